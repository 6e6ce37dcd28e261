/*
 * A summary row that adds the target count and a met marker, and can fly its icon into a HUD item.
 * SetObjective undoes any earlier flight by restoring the icon's position and scale.
 */
using UnityEngine;
using System.Collections;

public class ObjectiveSummaryItem : ObjectiveInfoItemBase {
	public const float HEIGHT = 115;
	public UILabel remainingLabel;
	public UILabel infoLabel;
	public Transform iconTransform;

	private Vector3 _originalIconScale;

	void Awake () {
        _originalIconScale = iconTransform.localScale;
    }
	
	public override void SetObjective (LevelObjective objective, byte index) {
		base.SetObjective(objective, index);
		iconTransform.gameObject.SetActive(true);
		iconTransform.localPosition = Vector3.zero;
		// A zero recorded scale is not restored, since it would hide the icon.
		if (_originalIconScale.sqrMagnitude != 0) {
			iconTransform.localScale = _originalIconScale;
		}
		
		// At least two digits: 5 shows as "05", 120 as "120".
		remainingLabel.text = objective.targetValue.ToString("00");
		infoLabel.text = objective.GetObjectiveText();
		
		if (objective.IsMet) {
			passed.SetActive(true);
		}
	}
	
	public void AnimateTowardsHUD (ObjectiveHudItem hudItem, float delay) {
		Vector3 startPos = iconTransform.position;
		Vector3 targetPos = hudItem.transform.position;
		targetPos.z = startPos.z;

		Vector3 startScale = iconTransform.localScale;
		Vector3 targetScale = hudItem.transform.parent.localScale;
		
		// After delay, t runs from 0 to 1 over 0.5 seconds, moving the icon in world space at its
		// own depth and scaling it to the HUD parent's scale. At the end the HUD item is shown and
		// the icon is hidden a frame later.
		MyTween.ValueTo(
			this,
			0, 1,
			0.5f,
			(float t)=>{
				iconTransform.position = Vector3.Lerp(startPos, targetPos, t);
				iconTransform.localScale = Vector3.Lerp(startScale, targetScale, t);
			},
			delay, MyTween.Ease.linear,
			()=>{
				StartCoroutine(DelayedHideIconCoroutine());
				hudItem.Show();
			}
		);
	}

	private IEnumerator DelayedHideIconCoroutine () {
		yield return null;
		iconTransform.gameObject.SetActive(false);
	}
}
