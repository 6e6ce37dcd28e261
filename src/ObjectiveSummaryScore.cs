/*
 * Shows the current level's bronze score threshold as a score objective and can fly its icon onto
 * a HUD item. Awake records the icon's starting position and scale. Set restores them and
 * refreshes the labels on each enable. AnimateTowardsHUD moves and hides the icon, so Set must run
 * again before the icon is reused.
 */
using UnityEngine;
using System.Collections;

public class ObjectiveSummaryScore : MonoBehaviour
{
	public UILabel remainingLabel;
	public UILabel infoLabel;
	public Transform iconTransform;
	public Transform hudItem;
	public GameObject passed;

	private Vector3 _originalIconPos;
	private Vector3 _originalIconScale;

	private void Awake()
	{
		_originalIconPos = iconTransform.localPosition;
		_originalIconScale = iconTransform.localScale;
	}

	void OnEnable()
	{
		LevelTemplate currentLevel = LevelLauncher.Instance.CurrentLevel;
		Set(currentLevel);
	}

	public void Set(LevelTemplate levelTemplate)
	{
		iconTransform.gameObject.SetActive(true);
		iconTransform.localScale = _originalIconScale;
		iconTransform.localPosition = _originalIconPos;

		int threshold = levelTemplate.bronzeThreshold;
		remainingLabel.text = threshold.ToString();
		infoLabel.text = string.Format(Localization.Get("levelInfo.scoreObjective"), threshold);
		if(passed != null)
		{
			// The passed marker is optional; when present it turns on once the running score
			// reaches the bronze threshold, e.g. threshold 1000 and score 1000 shows it.
			passed.SetActive(StatsManager.GetScore() >= threshold);
		}
	}

	public void AnimateTowardsHUD()
	{
		Vector3 startPos = iconTransform.position;
		Vector3 targetPos = this.hudItem.position;
		targetPos.z = startPos.z;

		Vector3 startScale = iconTransform.localScale;
		Vector3 targetScale = this.hudItem.transform.parent.localScale;

		MyTween.ValueTo(this, 0, 1, 0.5f, delegate(float t)
		{
			iconTransform.position = Vector3.Lerp(startPos, targetPos, t);
			iconTransform.localScale = Vector3.Lerp(startScale, targetScale, t);
		}, 0, MyTween.Ease.easeOutCubic, delegate
		{
			StartCoroutine(DelayedHideIconCoroutine());
			hudItem.gameObject.SetActive(true);
		});
	}

	private IEnumerator DelayedHideIconCoroutine()
	{
		// Waits one frame so the HUD item activated alongside this coroutine is shown before the
		// icon hides.
		yield return null;

		iconTransform.gameObject.SetActive(false);
	}
}
