/*
 * Mirrors the map's zoom state from MapZoomedIn and MapZoomedOut notifications. A click becomes
 * the opposite action on MapViewManager: zoom out when zoomed in, zoom in otherwise.
 */
using UnityEngine;

public class MapZoomOutButton : MonoBehaviour
{
    bool _isZoomedIn;

    void Awake()
    {
        NotificationCenter.AddListener(OnMapZoomedIn, NotificationType.MapZoomedIn);
        NotificationCenter.AddListener(OnMapZoomedOut, NotificationType.MapZoomedOut);									
    }
    
    void OnDestroy()
    {
        // If we are just exiting the app, there's no point in removing listeners.
        if (App.isQuitting == true)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnMapZoomedIn, NotificationType.MapZoomedIn);
        NotificationCenter.RemoveListener(OnMapZoomedOut, NotificationType.MapZoomedOut);
    }

    void OnMapZoomedIn(Notification note)
    {
        _isZoomedIn = true;        
    }

    void OnMapZoomedOut(Notification note)
    {
        _isZoomedIn = false;
    }

    /// <summary>
    /// The state starts as not zoomed in, so a click before any notification asks to zoom in.
    /// </summary>
    void OnClick()
    {
        if (_isZoomedIn)
        {
            MapViewManager.Instance.OnZoomOutButtonClicked();            
        }
        else
        {
            MapViewManager.Instance.OnZoomInButtonClicked();
        }
    }
}
