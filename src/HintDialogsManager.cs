/*
 * Shows hint screens in response to game notifications. Swap notifications keep a count of
 * consecutive failed tile swaps. The second failure shows the match-three hint and unsubscribes
 * both swap handlers. Game start either drops the swap handlers (index 2 and up) or resets the
 * count. At two level indices it also schedules a hint five seconds later, guarded by a saved
 * AVPrefs flag.
 */
using UnityEngine;
using System.Collections;

public class HintDialogsManager : MonoBehaviour {
	public ScreenBase matchThreeHint;
	public ScreenBase level66Hint;
	public ScreenBase level82Hint;

	private int _numOfFailedSwaps;
	
	void Start() {
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnFailedTileSwap, NotificationType.FailedTileSwap);
		NotificationCenter.AddListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
	}

	void OnDestroy() {
		// While the app is quitting, the handlers are left registered and no unsubscribe runs.
		if (App.isQuitting) {
			return;
		}
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnFailedTileSwap, NotificationType.FailedTileSwap);
		NotificationCenter.RemoveListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
	}
	
	void OnGameStart(Notification note) {
		if (LevelLauncher.Instance.CurrentLevelIndex >= 2) {
			NotificationCenter.RemoveListener(OnFailedTileSwap, NotificationType.FailedTileSwap);
			NotificationCenter.RemoveListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
		}
		else {
			_numOfFailedSwaps = 0;
		}

		if (LevelLauncher.Instance.CurrentLevelIndex == 65 && LeanplumWrapper.Instance.ShowHintForLevel66 && AVPrefs.GetInt("HasAlreadySeenHintForLevel66", 0) == 0) {
				StartCoroutine(DelayedShowCoroutine(level66Hint, 5f));
				// The seen flag is set and saved at once, before the five-second delay runs out.
				AVPrefs.SetInt("HasAlreadySeenHintForLevel66", 1);
				AVPrefs.Save();
		}
	
		if (LevelLauncher.Instance.CurrentLevelIndex == 81 && LeanplumWrapper.Instance.ShowHintForLevel82 && AVPrefs.GetInt("HasAlreadySeenHintForLevel82", 0) == 0) {
			StartCoroutine(DelayedShowCoroutine(level82Hint, 5f));
			AVPrefs.SetInt("HasAlreadySeenHintForLevel82", 1);
			AVPrefs.Save();
		}
	}

	void OnFailedTileSwap(Notification note) {
		_numOfFailedSwaps++;

		// Equality combined with the unsubscribe below means the hint fires once: fail, fail shows
		// it, while fail, success, fail leaves the count at 1.
		if (_numOfFailedSwaps == 2) {
			matchThreeHint.Show();
			NotificationCenter.RemoveListener(OnFailedTileSwap, NotificationType.FailedTileSwap);
			NotificationCenter.RemoveListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
		}
	}

	void OnSuccessfulTileSwap(Notification note) {
		_numOfFailedSwaps = 0;
	}

	IEnumerator DelayedShowCoroutine(ScreenBase screen, float delay) {
		yield return new WaitForSeconds(delay);
		screen.Show();
	}
}
