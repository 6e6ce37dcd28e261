/*
 * Runs show and hide transitions for a screen by passing them to each UIElementTransition among
 * its children, including inactive ones, and reports progress through public callbacks. Show
 * activates the object, starts each element and raises OnShowComplete after a fixed wait. Hide
 * raises OnHideStarting, then finishes when every element has reported its hide or after one
 * real-time second, whichever comes first. Finishing deactivates the object and raises
 * OnHideComplete.
 */
using UnityEngine;

public class ScreenBase : MonoBehaviour
{
    const float MAX_TRANSITION_TIME = 0.5f;

    [System.NonSerialized]
    public System.Action OnShowComplete, OnHideStarting, OnHideComplete;

    private UIElementTransition[] _elements;
    private bool _isHiding;

    private UIElementTransition[] Elements
    {
        get
        {
            if (_elements == null)
                _elements = GetComponentsInChildren<UIElementTransition>(true);
            return _elements;
        }
    }


	void OnDisable()
    {
        if (App.isQuitting)
            return;

		if (_isHiding)
		{
			HideTransitionsComplete();
		}
    }


    public virtual void Show()
    {
        _isHiding = false;

        gameObject.SetActive(true);        

        StopAllCoroutines();

        SendMessage("ShowMsg", SendMessageOptions.DontRequireReceiver);

        for (int i = 0; i < Elements.Length; i++)
        {
            var element = Elements[i];            
            element.Show();
        }

        StartCoroutine(OnShowTransitionsCompleteCoroutine());
    }


    public virtual void Hide()
    {
		if (_isHiding)
			return;

        _isHiding = true;

        if (OnHideStarting != null)
            OnHideStarting();

		if (!gameObject.activeInHierarchy) 
		{
			HideTransitionsComplete();
			return;
		}

		StopAllCoroutines();

		SendMessage ("HideMsg", SendMessageOptions.DontRequireReceiver);

		// Counts down as element callbacks arrive; with zero elements no callback fires, so only
		// the backup coroutine ends the hide.
		int numToHide = Elements.Length;
		StartCoroutine (BackupOnHideCompleteCoroutine ());

		for (int i = 0; i < Elements.Length; i++) 
		{
			var element = Elements [i];
			element.Hide (() =>
				{
					numToHide--;
					if (numToHide == 0) {
						HideTransitionsComplete ();
					}
				});
		}
    }

	private System.Collections.IEnumerator OnShowTransitionsCompleteCoroutine()
    {
        if (Elements.Length > 0)
            yield return new WaitForSeconds(MAX_TRANSITION_TIME);

        if (OnShowComplete != null)
            OnShowComplete();
    }


	private System.Collections.IEnumerator BackupOnHideCompleteCoroutine()
	{
		float timeToHide = Time.realtimeSinceStartup + 1.0f;
		while (Time.realtimeSinceStartup < timeToHide) {
			yield return null;
		}

		HideTransitionsComplete();
	}


	private void HideTransitionsComplete()
    {
        // Cleared before deactivating so the OnDisable that SetActive(false) triggers does not
        // call this method a second time.
        _isHiding = false;
        gameObject.SetActive(false);

        if (OnHideComplete != null)
            OnHideComplete();
    }
}
