/*
 * Shows the free-hearts countdown: when enabled it hides itself unless the offer runs, otherwise a
 * coroutine refreshes the label every half second.
 */
using UnityEngine;
using System.Collections;

public class FreeHeartsButton : MonoBehaviour
{
	public UILabel label;
	
	void OnEnable()
	{		
		if (LeanplumWrapper.Instance.FreeHearts.IsRunning())
		{
			StartCoroutine(UpdateLabelCoroutine());		
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	private IEnumerator UpdateLabelCoroutine()
	{
		// The loop has no exit; deactivating the game object stops the coroutine.
		while(true)
		{
			int secondsLeft = LeanplumWrapper.Instance.FreeHearts.SecondsLeft;
			if (secondsLeft > 0)
			{
				label.text = UIUtils.FormatSeconds(secondsLeft);
			}
			else
			{
				gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
}
