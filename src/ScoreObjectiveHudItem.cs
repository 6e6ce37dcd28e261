/*
 * Game start clears the opponent score, shows the full bronze threshold and hides the counter.
 * Each score update of the player's own recomputes the remainder from StatsManager, while opponent
 * score posts are only stored for HasOtherPlayerCompletedObjective to compare with the threshold.
 */
using UnityEngine;

/// <summary>
/// In-game counter of the score still needed for the level's first star. In a duel it also keeps
/// the opponent's score.
/// </summary>
public class ScoreObjectiveHudItem : MonoBehaviour
{
	public UILabel remaining;

	private int _opponentScore;

	void Awake()
	{
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnUpdatedScore, NotificationType.UpdatedStatTypeScore);
		NotificationCenter.AddListener(OnUpdateOtherPlayerScore, NotificationType.UpdateOtherPlayerScore);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnUpdatedScore, NotificationType.UpdatedStatTypeScore);
		NotificationCenter.RemoveListener(OnUpdateOtherPlayerScore, NotificationType.UpdateOtherPlayerScore);
	}

	public bool HasOtherPlayerCompletedObjective()
	{
		LevelTemplate level = TilePuzzleController.Instance != null ? TilePuzzleController.Instance.CurrentLevel : null;
		// False when no level is loaded, as well as before the opponent reaches the threshold.
		return level != null && _opponentScore >= level.bronzeThreshold;
	}

	private void UpdateRemaining(int score)
	{
		LevelTemplate level = TilePuzzleController.Instance.CurrentLevel;
		if (level != null)
		{
			// Clamped at zero: a threshold of 500 and a score of 620 show 0, not -120.
			remaining.text = Mathf.Max(0, level.bronzeThreshold - score).ToString();
		}
	}

	private void OnGameStart(Notification note)
	{
		_opponentScore = 0;
		UpdateRemaining(0);
		gameObject.SetActive(false);
	}

	private void OnUpdatedScore(Notification note)
	{
		UpdateRemaining(StatsManager.GetScore());
	}

	private void OnUpdateOtherPlayerScore(Notification note)
	{
		// The payload must be a boxed int, or the unboxing cast throws.
		_opponentScore = (int)note.data;
	}
}
