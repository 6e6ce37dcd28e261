/*
 * Toggles a map button by whether an object named after it plus "Dummy" is vertically within the
 * UI camera's viewport. That placeholder is looked up on enable and again on each map-loaded
 * notification. If no placeholder is found, the button is hidden and Update leaves it alone.
 */
using UnityEngine;

/// <summary>
/// Shows the map button only while its "Dummy" placeholder is visible on screen.
/// </summary>
public class MapButtonNavigationShower : MonoBehaviour
{
	public GameObject mapButton;
	private Transform _transformToMonitor;
	
	void Awake ()
	{
		NotificationCenter.AddListener(OnMapLoaded, NotificationType.MapLoaded);
	}

	void OnDestroy ()
	{
		// The listener is not removed while the app is quitting.
		if (App.isQuitting) {
			return;
		}
		NotificationCenter.RemoveListener(OnMapLoaded, NotificationType.MapLoaded);
	}

	void OnEnable ()
	{
		GameObject gameObjectToMonitor = GameObject.Find(mapButton.name + "Dummy");
		if (gameObjectToMonitor != null) {
			_transformToMonitor = gameObjectToMonitor.transform;
			mapButton.SetActive(true);
		} else {
			_transformToMonitor = null;
			mapButton.SetActive(false);	
		}
	}
	
	void Update ()
	{
		if (_transformToMonitor != null) {
			Vector3 currentPosInScreen = UICamera.mainCamera.WorldToViewportPoint(_transformToMonitor.position);
			// Only the vertical coordinate matters. For example, y = 1.2 (above the screen) hides
			// the button, and y = 0.5 shows it.
			if (currentPosInScreen.y > 0 && currentPosInScreen.y < 1) {
				mapButton.SetActive(true);
			} else {
				mapButton.SetActive(false);
			}
		}	
	}	
	
	void OnMapLoaded (Notification note)
	{
		OnEnable();
	}
}
