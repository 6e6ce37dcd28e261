using System.Collections;
using UnityEngine;

/// <summary>
/// Speaks each level tutorial step: its text is typed out, FinishedSpeechBubbleTextAnimation is
/// posted, and a step with a continue button holds the board (isActive, no swiping) until the
/// button posts ContinueTutorial. The end of the tutorial, or of the game, clears it.
/// </summary>
public class TutorialSpeechBubble : MonoBehaviour
{
	private const float TIME_PER_CHARACTER = 0.02f;

	public static bool isActive;

	public UILabel label;
	public GameObject continueButton;

	private void Awake()
	{
		NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.GameWon);
		NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.GameLost);
	}

	private void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.GameLost);
	}

	private void OnShowNextTutorialStep(Notification note)
	{
		TutorialStep step = (TutorialStep)note.data;
		isActive = step.enableContinueButton;
		if (isActive)
		{
			GameInput.IsSwipingEnabled = false;
		}
		continueButton.SetActive(false);
		StopAllCoroutines();
		// A message alone is read on with the button, unless the step hides it.
		bool showContinueButton = step.enableContinueButton || (step.actionType == TutorialStep.ActionType.MessageOnly && !step.doNotShowOkButton);
		StartCoroutine(TypeTextCoroutine(step.textKey == null ? string.Empty : Localization.Get(step.textKey), showContinueButton));
	}

	private IEnumerator TypeTextCoroutine(string text, bool showContinueButton)
	{
		for (int i = 1; i <= text.Length; i++)
		{
			label.text = text.Substring(0, i);
			yield return new WaitForSeconds(TIME_PER_CHARACTER);
		}
		continueButton.SetActive(showContinueButton);
		NotificationCenter.Post(NotificationType.FinishedSpeechBubbleTextAnimation);
	}

	public void OnContinueButtonClickedMsg()
	{
		Release();
		NotificationCenter.Post(NotificationType.ContinueTutorial);
	}

	private void OnFinishedTutorial(Notification note)
	{
		StopAllCoroutines();
		label.text = string.Empty;
		Release();
	}

	private void Release()
	{
		if (isActive)
		{
			isActive = false;
			GameInput.IsSwipingEnabled = true;
		}
		continueButton.SetActive(false);
	}
}
