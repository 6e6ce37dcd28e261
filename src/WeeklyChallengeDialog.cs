/*
 * Shows the full weekly challenge dialog: the letter, the goal, a progress counter and a time-left
 * label refreshed every second. Once stored progress reaches the target, the collect button
 * replaces the time label. Closing or collecting then opens the weekly-challenge chest and
 * subscribes a listener. When a prize is picked, that listener marks the challenge won and
 * unsubscribes itself.
 */
using System.Collections;
using UnityEngine;

public class WeeklyChallengeDialog : MonoBehaviour
{
	public CharacterMaskSetter character;
	public UILabel goal;
	public UILabel timeLeft;
	public UILabel letter;
	public UILabel counter;
	public ScreenBase prizesDialog;
	public GameObject collectButton;
	public OpenChestDialog chestDialog;

	void OnEnable()
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		char letterChar = data.Letter;

		character.SetMaskAndDisableRandomMaskChoosing(data.MaskIndex);

		string upperLetter = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters(letterChar.ToString().ToUpper());
		goal.text = string.Format(Localization.Get("weeklyChallenge.dialog.goal"), data.WordsToForm, upperLetter);
		letter.text = upperLetter;

		counter.text = string.Format("{0}/{1}", data.NumOfGoldenTilesUsed, data.WordsToForm);
		StartCoroutine(UpdateTimeLeftCoroutine());

		bool isClaimingWinning = IsClaimingWinning();
		collectButton.SetActive(isClaimingWinning);
		timeLeft.cachedGameObject.SetActive(!isClaimingWinning);
		if (isClaimingWinning)
			SoundManager.Play(SoundEvent.GameWin);

		Mixpanel.SendEvent(string.Format("View {0} Weekly Challenge dialog", letterChar));

		// Removes a listener left over from an earlier collect whose prize was never picked.
		NotificationCenter.RemoveListener(OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}

	static bool IsClaimingWinning()
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		// Uses >=, so a count above the target still counts as a win.
		return data.NumOfGoldenTilesUsed >= data.WordsToForm;
	}

	IEnumerator UpdateTimeLeftCoroutine()
	{
		while (true)
		{
			timeLeft.text = LeanplumWrapper.Instance.WeeklyChallenge.GetFormattedTimeLeft();
			yield return new WaitForSeconds(1.0f);
		}
	}

	public void OnOpenPossiblePrizesDialogButtonMsg()
	{
		prizesDialog.Show();
	}

	public void OnCloseButtonMsg()
	{
		// Once the target is reached, closing acts as collecting, so the chest is always offered.
		if (IsClaimingWinning())
			OnCollectButtonMsg();
		else
			GetComponent<Dialog>().ClosedByPlayerMsg();
	}

	public void OnCollectButtonMsg()
	{
		GetComponent<Dialog>().ClosedByPlayerMsg();

		chestDialog.Show(ChestType.weeklyChallenge);

		NotificationCenter.AddListener(OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}

	void OnChestPrizeSelected(Notification note)
	{
		// Unsubscribes first, so only the first prize selection after collecting marks the
		// challenge won.
		NotificationCenter.RemoveListener(OnChestPrizeSelected, NotificationType.ChestPrizeSelected);

		LeanplumWrapper.Instance.WeeklyChallenge.HasAlreadyWonWeeklyChallenge = true;
	}
}
