/*
 * Polls IsPortrait every frame and posts OrientationChanged when the result differs from the
 * cached value; the nullable cache starts null, so the first Update always posts.
 */
using UnityEngine;

public class DeviceOrientationChecker : MonoBehaviour
{
    bool? _isPortrait;

	void Update ()
	{
        if(_isPortrait != IsPortrait())
        {
            _isPortrait = IsPortrait();
            Debug.Log("Changed device orientation. Portrait :" + _isPortrait);
            NotificationCenter.Post(NotificationType.OrientationChanged);
        }
	}

    public static bool IsPortrait()
    {
	   return true;
    }
}
