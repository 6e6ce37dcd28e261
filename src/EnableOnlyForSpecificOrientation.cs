/*
 * Keeps its GameObject active only in the orientation it is marked for: Start subscribes to
 * OrientationChanged and applies the current orientation at once, and OnDestroy unsubscribes
 * unless the app is quitting.
 */
using UnityEngine;

public class EnableOnlyForSpecificOrientation : MonoBehaviour
{
    public bool isForPortraitOnly;

	void Start () 
    {
        // The subscription spans Start to OnDestroy rather than enable and disable, so the handler
        // still runs after it has deactivated its own GameObject and can switch it back on.
        NotificationCenter.AddListener(OnOrientationChanged,    NotificationType.OrientationChanged);
        // Called with null to set the initial state; the handler never reads its argument.
        OnOrientationChanged(null);
	}
	
    void OnDestroy()
    {
		if(App.isQuitting) return;

        NotificationCenter.RemoveListener(OnOrientationChanged, NotificationType.OrientationChanged);
    }

    void OnOrientationChanged(Notification note)
    {
        if(DeviceOrientationChecker.IsPortrait())
        {
            gameObject.SetActive(isForPortraitOnly);
        }
        else
        {
            gameObject.SetActive(!isForPortraitOnly);
        }
    }
}
