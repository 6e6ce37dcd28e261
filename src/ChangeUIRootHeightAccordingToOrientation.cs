/*
 * Sets the sibling UIRoot's manualHeight each time an orientation change is posted: 1024 in
 * portrait, otherwise a height that keeps the screen's aspect ratio at a width of 1024.
 */
using UnityEngine;

public class ChangeUIRootHeightAccordingToOrientation : MonoBehaviour
{
    UIRoot uiRoot;

    void Awake()
    {
        uiRoot = GetComponent<UIRoot>();
    }

    void OnEnable()
    {
        NotificationCenter.AddListener(OnOrientationChanged,	NotificationType.OrientationChanged);
    }

	void OnDisable()
	{
		if(App.isQuitting) return;
		
        NotificationCenter.RemoveListener(OnOrientationChanged,	NotificationType.OrientationChanged);
	}

    void OnOrientationChanged(Notification note)
    {
        if(DeviceOrientationChecker.IsPortrait())
        {
            uiRoot.manualHeight = 1024;
        }
        else
        {
            // Example: a 2048x1536 screen gives 1024 / 2048 = 0.5 and 1536 * 0.5 = 768; the int
            // cast truncates any fraction.
            var screenAspect = (float)1024 / Screen.width;
            uiRoot.manualHeight = (int)(Screen.height * screenAspect);
        }
    }
}
