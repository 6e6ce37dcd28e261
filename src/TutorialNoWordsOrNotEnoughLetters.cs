/*
 * Shows a help screen when the puzzle idles on the first two levels, once enough tutorial steps
 * have passed and either no word can be formed or fewer than 8 letters remain. Otherwise it hides
 * the screen. GameStart adds the level listeners and ViewingMap removes them. A step counter,
 * reset on each game start, delays the help until level 0 has shown 10 steps or level 1 has shown
 * 5.
 */
using UnityEngine;

public class TutorialNoWordsOrNotEnoughLetters : MonoBehaviour {
	
	private ScreenBase _screen;

	private const int LETTER_COUNT_THRESHOLD_WHEN_TO_SHOW_HELP = 8;

	private const int LAST_LEVEL_NUMBER_TO_SHOW_TIP = 2;
	private int _currentTutorialStep;

	void Start () {
		_screen = GetComponent<ScreenBase>();
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
		gameObject.SetActive(false);
		// Applies the game-start check once for the level already loaded.
		OnGameStart(null);
	}

	void OnDestroy () {
		if (App.isQuitting) return;
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
	}
	
	private void OnGameStart (Notification note) {
		// Only level indices 0 and 1 register listeners.
		if (LevelLauncher.Instance.CurrentLevelIndex < LAST_LEVEL_NUMBER_TO_SHOW_TIP) {
			_currentTutorialStep = 0;
			NotificationCenter.AddListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
			NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
			NotificationCenter.AddListener(OnGameOver, NotificationType.ObjectivesMet);
			NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
		}
	}

	private void OnViewingMap (Notification note) {
		NotificationCenter.RemoveListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.ObjectivesMet);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
	}

	private void OnGameOver (Notification note) {
		_screen.Hide();
	}

	private void OnShowNextTutorialStep (Notification note) {
		_currentTutorialStep++;
	}

	private void OnPuzzleIdleState (Notification note) {

		// Idle states are ignored until enough tutorial steps have shown: 10 on level 0, 5 on
		// level 1.
		if (LevelLauncher.Instance.CurrentLevelIndex == 0 && _currentTutorialStep < 10) {
			return ;
		}
		if (LevelLauncher.Instance.CurrentLevelIndex == 1 && _currentTutorialStep < 5) {
			return ;
		}

		// Shown when no word can be formed from the board's letters; otherwise the letter count
		// decides.
		if (TilePuzzleController.Instance.FindHintForWordFormedWithCurrentLetters() == false) {
			_screen.Show();
			return;
		}

		if (TilePuzzleController.Instance.GetNumOfLettersOnBoard() < LETTER_COUNT_THRESHOLD_WHEN_TO_SHOW_HELP) {
			_screen.Show();
		}
		else {
			_screen.Hide();
		}
	}
}
