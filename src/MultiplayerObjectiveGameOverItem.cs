/*
 * Fills one game-over row for a level objective in a multiplayer match, comparing the local
 * player's final value and the opponent's with the objective's target. SetObjective hides the
 * opponent markers, then starts two one-second linear tweens from 0. The first counts the local
 * value into actualLabel. The second counts the opponent's value, fetched by objective index from
 * MultiplayerManager, into opponentActualLabel. Each tween's completion callback shows a pass or
 * fail marker, and the local callback also plays a sound.
 */
using UnityEngine;

public class MultiplayerObjectiveGameOverItem : ObjectiveInfoItemBase
{
	public UILabel actualLabel;
	public UILabel targetLabel;
	
	public UILabel opponentActualLabel;
	public GameObject opponentFailed;
	public GameObject opponentPassed;
	
	public override void SetObjective( LevelObjective objective, byte index )
	{
		base.SetObjective(objective, index);
		
		// Both opponent markers start hidden so the opponent tween's completion callback can
		// reveal exactly one.
		opponentFailed.SetActive(false);
		opponentPassed.SetActive(false);
		
		AnimateActualVsTargetValues();
		
		byte opponentObjectiveValue = MultiplayerManager.Instance.GetOpponentObjectiveActualValue(index);
		AnimateOpponentValue(opponentObjectiveValue);
	}
	
	protected override void SetEnabledUIElements(bool isEnabled)
	{
		base.SetEnabledUIElements(isEnabled);
		
		actualLabel.enabled = isEnabled;
		targetLabel.enabled = isEnabled;
		opponentActualLabel.enabled = isEnabled;
	}
	
	private void AnimateActualVsTargetValues()
	{
		int prevValue = 0;
		
		MyTween.ValueTo(this,
						0,
						_objective.Actual,
						1f,
						(value) =>
						{
			// The cast truncates the tweened float, so the label counts in whole numbers; for
			// example, 4.7 shows as 04.
			int floorValue = (int)value;
			if (floorValue != prevValue)
			{
				prevValue = floorValue;
			}
			
			UpdateActualVsTargetLabel(floorValue);
		},
						0,
						MyTween.Ease.linear,
						() =>
						{
			if (_objective.Actual < _objective.targetValue)
			{
				// Failed is shown only once counting ends, whereas passed may already have been
				// shown mid-count by UpdateActualVsTargetLabel.
				failed.SetActive(true);
				SoundManager.Play(SoundEvent.GameOver_ObjectiveNotReached, 0f);
			}
			else
			{
				SoundManager.Play(SoundEvent.GameOver_ObjectiveReached, 0f);
			}
		},
						MyTween.Loop.none,
						0,
						false);
	}
	
	private void AnimateOpponentValue(int opponentValue)
	{
		int prevValue = 0;
		
		MyTween.ValueTo(this,
						0,
						opponentValue,
						1f,
						(value) =>
						{
			int floorValue = (int)value;
			if (floorValue != prevValue)
			{
				prevValue = floorValue;
			}
			
			UpdateOpponentLabel(floorValue);
		},
						0,
						MyTween.Ease.linear,
						() =>
						{
			if (opponentValue < _objective.targetValue)
			{
				opponentFailed.SetActive(true);
			}
			else
			{
				opponentPassed.SetActive(true);
			}
		},
						MyTween.Loop.none,
						0,
						false);
	}
	
	private void UpdateActualVsTargetLabel(int actualValue)
	{
		string numberColor;
		if (actualValue < _objective.targetValue)
		{
			numberColor = "[fdd414]";
		}
		else
		{
			numberColor = "[00ff30]";
			
			// Passed appears as soon as the counting value reaches the target, before the tween
			// finishes.
			passed.SetActive(true);
		}
		
		// The "00" format pads to two digits, so 7 shows as 07. The colour tag prefix changes once
		// the value reaches the target.
		actualLabel.text = numberColor + actualValue.ToString("00");
		targetLabel.text = _objective.targetValue.ToString("00");
	}
	
	private void UpdateOpponentLabel(int actualValue)
	{
		string numberColor;
		if (actualValue < _objective.targetValue)
		{
			numberColor = "[fdd414]";
		}
		else
		{
			numberColor = "[00ff30]";
		}
		opponentActualLabel.text = numberColor + actualValue.ToString("00");
	}
}
