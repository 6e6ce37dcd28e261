using UnityEngine;

/// <summary>
/// Plays the menu music. With no audio device the music is its volume, faded over time as the
/// callers ask, and shown beside the object.
/// </summary>
public class MusicManager : MonoBehaviour, IDescribed
{
	private static MusicManager _instance;

	public float menuMusicVolume = 1f;

	private float _volume;
	private float _volumeBeforeFadeOut;
	private bool _isPlayingMenuMusic;
	private int _fadeId;

	public static MusicManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MusicManager)) as MusicManager;
			}
			return _instance;
		}
	}

	public bool IsAlreadyPlayingMenuMusic
	{
		get
		{
			return _isPlayingMenuMusic;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// A volume of -1 means menuMusicVolume. The music fades in over one second after the delay.
	/// </summary>
	public void PlayMenuMusic(float delay = 0f, float volume = -1f)
	{
		_isPlayingMenuMusic = true;
		_volume = 0f;
		FadeTo(volume < 0f ? menuMusicVolume : volume, 1f, delay);
	}

	public void FadeCurrentSourceToVolume(float volume, float time)
	{
		FadeTo(volume, time, 0f);
	}

	public void FadeOutCurrentSource(float time)
	{
		_volumeBeforeFadeOut = _volume;
		FadeTo(0f, time, 0f);
	}

	public void FadeInCurrentSource(float time)
	{
		FadeTo(_volumeBeforeFadeOut, time, 0f);
	}

	private void FadeTo(float volume, float time, float delay)
	{
		MyTween.StopAnimation(this, _fadeId);
		_fadeId = MyTween.ValueTo(this, _volume, volume, time, v => _volume = v, delay, MyTween.Ease.linear, null, MyTween.Loop.none, 1, true);
	}

	public string Describe()
	{
		return _isPlayingMenuMusic ? "menu music " + _volume.ToString("0.##") : string.Empty;
	}
}
