using System.Collections;
using UnityEngine;

/// <summary>
/// The story shown before the first level of each map. MenuManager instantiates it over a black
/// screen; it fades the scene in, shows its frames one after another, and when the last frame is
/// over, or on a tap, posts StoryBoardFinished (which starts the level) and removes itself.
/// </summary>
public class StoryBoard : MonoBehaviour
{
	public GameObject[] frames;
	public float secondsPerFrame = 3f;

	private bool _isFinished;

	void Start()
	{
		SceneFader.Instance.FadeToScene(null);
		StartCoroutine(PlayFramesCoroutine());
	}

	IEnumerator PlayFramesCoroutine()
	{
		for (int i = 0; i < frames.Length; i++)
		{
			for (int j = 0; j < frames.Length; j++)
			{
				frames[j].SetActive(j == i);
			}
			yield return new WaitForSeconds(secondsPerFrame);
		}

		Finish();
	}

	void OnClick()
	{
		Finish();
	}

	private void Finish()
	{
		if (_isFinished)
		{
			return;
		}
		_isFinished = true;

		NotificationCenter.Post(NotificationType.StoryBoardFinished);
		Destroy(gameObject);
	}
}
