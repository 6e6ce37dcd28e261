/*
 * Shows a small in-game panel with the challenge letter and progress. The panel appears for five
 * seconds when enabled during a running, unwon week. It appears again after any word match once
 * the stored golden-tile count differs from _lastCount, the count last displayed. Half a second
 * later the counter updates, with a sound and sparks flying to the letter.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// This script is the game view (not the overall map view) appearing when in a game and the player is trying to find the letter of the weekly challenge
/// </summary>
public class WeeklyChallengeInGameState : MonoBehaviour
{
	public GameObject graphics;
	public GameObject checkmark;
	public UILabel letter;
	public UILabel counter;

	ScreenBase _screen;
	Vector3 _originalPos;
	int _lastCount;

	void Awake()
	{
		_screen = graphics.GetComponent<ScreenBase>();
		_originalPos = graphics.transform.localPosition;

		NotificationCenter.AddListener(OnPreWordMatched, NotificationType.PreWordMatched);
	}

	void OnEnable()
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;

		if (data.IsWeeklyChallengeStillRunning && !data.HasAlreadyWonWeeklyChallenge)
		{
			// Restores the position captured in Awake before the panel is shown again.
			graphics.transform.localPosition = _originalPos;
			graphics.SetActive(true);
			Show();

			letter.text = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters(data.Letter.ToString().ToUpper());
			checkmark.SetActive(false);
			UpdateCounter();
		}
		else
		{
			graphics.SetActive(false);
		}
	}

	void OnDestroy()
	{
		NotificationCenter.RemoveListener(OnPreWordMatched, NotificationType.PreWordMatched);
	}

	void Show()
	{
		_screen.Show();
		StartCoroutine(HideCoroutine(5));
	}

	IEnumerator DelayedEffectCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		UpdateCounter();

		SoundManager.Play(SoundEvent.WordMatchedWithGoldenLetter);

		FXUtils.Instance.CreateSparksFromOutOfScreenToTransform(letter.cachedTransform);
	}

	IEnumerator HideCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		_screen.Hide();
	}

	void OnPreWordMatched(Notification note)
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		if (data.IsWeeklyChallengeStillRunning && _lastCount != data.NumOfGoldenTilesUsed)
		{
			Show();
			StartCoroutine(DelayedEffectCoroutine());
		}
	}

	void UpdateCounter()
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		_lastCount = data.NumOfGoldenTilesUsed;

		counter.text = string.Format("{0}/{1}", _lastCount, data.WordsToForm);

		// The checkmark is only switched on here; OnEnable switches it off each time.
		if (_lastCount >= data.WordsToForm)
			checkmark.SetActive(true);
	}
}
