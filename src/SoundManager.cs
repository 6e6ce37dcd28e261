using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound effects. There is no audio device here, so a sound is kept as what is playing:
/// the last effect started and the loops running, shown beside the object. The effects volume is
/// kept in PlayerPrefs; at 0 nothing plays.
/// </summary>
public class SoundManager : MonoBehaviour, IDescribed
{
	private const string SFX_VOLUME_KEY = "SfxVolume";

	private static SoundManager _instance;

	private HashSet<SoundEvent> _loopingSounds = new HashSet<SoundEvent>();
	private string _lastPlayed = string.Empty;

	public static SoundManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;
			}
			return _instance;
		}
	}

	public float SfxVolume
	{
		get
		{
			return PlayerPrefs.GetFloat(SFX_VOLUME_KEY, 1f);
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	public void SetSfxVolume(float volume)
	{
		PlayerPrefs.SetFloat(SFX_VOLUME_KEY, volume);
		if (volume == 0f)
		{
			StopAllSounds();
		}
	}

	public void StopAllSounds()
	{
		_loopingSounds.Clear();
		_lastPlayed = string.Empty;
	}

	/// <summary>
	/// onComplete runs once the sound has played; sounds here take no time.
	/// </summary>
	public static void Play(SoundEvent soundEvent, float delay = 0f, System.Action onComplete = null)
	{
		Begin(soundEvent.ToString(), delay, onComplete);
	}

	/// <summary>
	/// The letter's sound, pitched by its position in the word.
	/// </summary>
	public static void PlayLetterSound(char letter, int index)
	{
		Begin("Letter " + letter + index, 0f, null);
	}

	public static void Loop(SoundEvent soundEvent, float fadeInTime = 0f)
	{
		if (Instance != null && Instance.SfxVolume > 0f)
		{
			Instance._loopingSounds.Add(soundEvent);
		}
	}

	public static void Stop(SoundEvent soundEvent, float fadeOutTime = 0f)
	{
		if (Instance != null)
		{
			Instance._loopingSounds.Remove(soundEvent);
		}
	}

	private static void Begin(string sound, float delay, System.Action onComplete)
	{
		if (Instance != null && Instance.SfxVolume > 0f)
		{
			Instance.StartCoroutine(Instance.PlayCoroutine(sound, delay, onComplete));
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}

	private System.Collections.IEnumerator PlayCoroutine(string sound, float delay, System.Action onComplete)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		_lastPlayed = sound;
		if (onComplete != null)
		{
			onComplete();
		}
	}

	public string Describe()
	{
		return "sound: " + _lastPlayed + (_loopingSounds.Count > 0 ? " loops: " + string.Join(", ", _loopingSounds) : string.Empty);
	}
}
