/*
 * Shows one objective's result on the game-over screen. It counts the achieved value up from 0 to
 * the objective's actual value over one second, colouring it by whether the target is reached.
 * When the count ends it plays the reached or not-reached sound.
 */
using UnityEngine;

public class ObjectiveGameOverItem : ObjectiveInfoItemBase
{
	public const string NEGATIVE_COLOR_NGUI_STRING = "[fdd414]";
	public const string POSITIVE_COLOR_NGUI_STRING = "[00ff30]";
	public const float TIME_FOR_GAME_OVER_SUMMARY = 1f;
	
	public UILabel actualLabel;
	public UILabel targetLabel;
	public UILabel infoLabel;
	
	public override void SetObjective(LevelObjective objective, byte index)
	{
		base.SetObjective(objective, index);
		infoLabel.text = objective.GetObjectiveText();
		AnimateActualVsTargetValues();
	}
	
	protected override void SetEnabledUIElements(bool isEnabled)
	{
		base.SetEnabledUIElements(isEnabled);
		actualLabel.enabled = isEnabled;
		targetLabel.enabled = isEnabled;
	}
	
	void AnimateActualVsTargetValues()
	{
		int prevValue = 0;
		// Truncates each linear tween step to int and redraws the label; on completion a value
		// below target shows the failure marker.
		MyTween.ValueTo(this, 0, _objective.Actual, TIME_FOR_GAME_OVER_SUMMARY, value => {
			int newValue = (int) value;
			if(newValue != prevValue)
			{
				prevValue = newValue;
			}
			UpdateActualVsTargetLabel(newValue);
		}, 0, MyTween.Ease.linear, () => {
			if(_objective.Actual < _objective.targetValue)
			{
				failed.SetActive(true);
				SoundManager.Play(SoundEvent.GameOver_ObjectiveNotReached);
			} else {
				SoundManager.Play(SoundEvent.GameOver_ObjectiveReached);
			}
		});
	}
	

	void UpdateActualVsTargetLabel(int actualValue)
	{
		string color;
		
		// Reaching the target switches to the positive colour and shows the passed marker, which
		// stays on for the rest of the count.
		if(actualValue < _objective.targetValue)
		{
			color = NEGATIVE_COLOR_NGUI_STRING;
		} else {
			color = POSITIVE_COLOR_NGUI_STRING;
			passed.SetActive(true);
		}
		
		// "00" pads to at least two digits: 7 becomes 07, 123 stays 123.
		actualLabel.text = color + actualValue.ToString("00");
		targetLabel.text = _objective.targetValue.ToString("00");
	}
}
