/*
 * Drives the weekly challenge button on the map. It moves lower while the free-hearts offer runs,
 * fills in the mask, letter and counter, and opens the full dialog the first time a week is seen
 * or once the target is reached. A coroutine updates the time left every second; when the week
 * ends it recomputes the challenge, redraws and stops. After a weekly-challenge chest prize is
 * chosen, it clears the claiming flag, waits until no dialogs are open, and redraws.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// This script is the part of the overall map view that handles the weekly challenge (graphics of the button and displaying feedback when the picture changes). 
/// For the full weekly challenge dialog, please check out WeeklyChallengeDialog.cs
/// </summary>
public class WeeklyChallengeMapState : MonoBehaviour
{
	public GameObject graphics;
	public GameObject checkmark;
	public CharacterMaskSetter character;
	public UILabel letter;
	public UILabel counter;
	public UILabel timeLeft;
	public ScreenBase weeklyChallengeDialog;

	bool _isAlreadyInitialised;

	void Awake()
	{
		NotificationCenter.AddListener(OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
			return;
		
		NotificationCenter.RemoveListener(OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}

	void OnEnable()
	{
		if (MenuManager.Instance.CurrentState != MenuManager.MenuState.ViewingMap)
			return;

		if (LeanplumWrapper.Instance.FreeHearts.IsRunning())
			transform.localPosition = new Vector3(0, -163, 0);
		else
			transform.localPosition = new Vector3(0, -63, 0);

		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		// The first enable always refreshes. Later enables go straight to the dialog while a prize
		// claim is pending.
		if (data.IsPlayerClaimingPrize && _isAlreadyInitialised)
		{
			weeklyChallengeDialog.Show();
		}
		else
		{
			_isAlreadyInitialised = true;
			Refresh();

			StartCoroutine(UpdateTimeLeftCoroutine());
		}
	}

	void Refresh()
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;

		// Disabling graphics instead of component so that the coroutine is still running
		if (!data.IsEnabled || data.HasAlreadyWonWeeklyChallenge)
		{
			graphics.SetActive(false);
		}
		else
		{
			graphics.SetActive(true);
			character.SetMaskAndDisableRandomMaskChoosing(data.MaskIndex);
			letter.text = LanguinisLetterDistributor.Instance.GetWordWithProperCharacters(data.Letter.ToString().ToUpper());
			counter.text = string.Format("{0}/{1}", data.NumOfGoldenTilesUsed, data.WordsToForm);
			checkmark.SetActive(data.HasAlreadyWonWeeklyChallenge);

			if (!data.HasAlreadyWonWeeklyChallenge)
			{
				// Marks the week as seen before showing, so this intro opens once per _id.
				if (!data.HasAlreadySeenThisWeeklyChallenge && data.IsEnabled)
				{
					data.HasAlreadySeenThisWeeklyChallenge = true;
					weeklyChallengeDialog.Show();
				}

				// Runs independently of the check above, so one refresh can request the dialog
				// twice.
				if (data.NumOfGoldenTilesUsed >= data.WordsToForm)
				{
					weeklyChallengeDialog.Show();
				}
			}
		}
	}

	IEnumerator UpdateTimeLeftCoroutine()
	{
		WeeklyChallengeData weeklyChallenge = LeanplumWrapper.Instance.WeeklyChallenge;
		while (true)
		{
			if (weeklyChallenge.IsWeeklyChallengeStillRunning)
			{
				timeLeft.text = weeklyChallenge.GetFormattedTimeLeft();
			}
			else
			{
				// Moves to the next week's letter and end date and redraws. The coroutine then
				// ends, and the next non-claiming enable starts a new one.
				weeklyChallenge.UpdateWeeklyChallenge();
				Refresh();
				yield break;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}

	void OnClick()
	{
		Mixpanel.SendEvent("Click Weekly Challenge HUD icon");
		weeklyChallengeDialog.Show();
	}

	void OnChestPrizeSelected(Notification note)
	{
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		// note.data holds a boxed int, which is unboxed before the enum cast.
		ChestType chestType = (ChestType)(int)note.data;

		if (chestType == ChestType.weeklyChallenge)
		{
			// We need to use the dialog stack to decide whether the window is concluded
			data.IsPlayerClaimingPrize = false;
			StartCoroutine(WaitForClosingOfChestDialogCoroutine());
		}
	}

	IEnumerator WaitForClosingOfChestDialogCoroutine()
	{
		// Checks once per frame and redraws only after every dialog, including the chest, has
		// closed.
		while (Dialog.NumOfDialogs != 0)
		{
			yield return null;
		}
		
		Refresh();
		WeeklyChallengeData data = LeanplumWrapper.Instance.WeeklyChallenge;
		if (data.NumOfGoldenTilesUsed >= data.WordsToForm)
			checkmark.SetActive(true);
	}
}
