/*
 * Shows the score-objective game-over row in a multiplayer match. Each time the row is enabled, it
 * hides all four markers and writes both scores. It then sets the current level's bronze threshold
 * as the target and, after 0.3 seconds, marks the local and opponent results as passed or failed
 * against that threshold. A score equal to the threshold counts as passed.
 */
using UnityEngine;
using System.Collections;

public class MultiplayerScoreObjectiveGameOverItem : MonoBehaviour
{
	public UILabel target;
	public GameObject passed;
	public GameObject failed;
	
	public UILabel actualLabel;
	
	public UILabel opponentActualLabel;
	public GameObject opponentFailed;
	public GameObject opponentPassed;
	
	private void OnEnable()
	{
		passed.SetActive(false);
		failed.SetActive(false);
		opponentPassed.SetActive(false);
		opponentFailed.SetActive(false);
		actualLabel.text = StatsManager.GetScore().ToString();
		opponentActualLabel.text = MultiplayerManager.Instance.OpponentScore.ToString();
		
		// Without a live TilePuzzleController, the target label and markers stay unset, because
		// the threshold comes from its current level.
		if (TilePuzzleController.Instance != null)
		{
			int targetScore = TilePuzzleController.Instance.CurrentLevel.bronzeThreshold;
			target.text = targetScore.ToString();
			
			StartCoroutine(ShowDelayedPassedOrFailedCoroutine());
		}
	}
	
	private bool IsTargetScoreReached()
	{
		int targetScore = TilePuzzleController.Instance.CurrentLevel.bronzeThreshold;
		int actualScore = StatsManager.GetScore();
		
		return (actualScore >= targetScore);
	}
	
	private bool IsOpponentTargetScoreReached()
	{
		int targetScore = TilePuzzleController.Instance.CurrentLevel.bronzeThreshold;
		int actualScore = MultiplayerManager.Instance.OpponentScore;
		
		return (actualScore >= targetScore);
	}
	
	private IEnumerator ShowDelayedPassedOrFailedCoroutine()
	{
		// The markers and sound appear 0.3 seconds after the scores are written.
		yield return new WaitForSeconds(0.3f);
		// Need to check if TPC still exists, coz the coroutine might still be running after going Lobby.
		if (TilePuzzleController.Instance != null)
		{
			if (IsTargetScoreReached())
			{
				passed.SetActive(true);
				SoundManager.Play(SoundEvent.GameOver_ObjectiveReached, 0f);
			}
			else
			{
				failed.SetActive(true);
				SoundManager.Play(SoundEvent.GameOver_ObjectiveNotReached, 0f);
			}
			
			// The opponent's result only toggles markers; no sound plays for it.
			if (IsOpponentTargetScoreReached())
			{
				opponentPassed.SetActive(true);
			}
			else
			{
				opponentFailed.SetActive(true);
			}
		}
	}
}
