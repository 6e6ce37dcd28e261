/*
 * Shows the follow-us screen once per install, the first time the map is viewed at least twice in
 * a session after at least 15 levels are completed. A flag stored in AVPrefs keeps it from showing
 * again, and a debug button can show it at any time.
 */
using UnityEngine;

public class FollowUsDialog : MonoBehaviour
{
	private ScreenBase _screen;
	/// <summary>
	/// Not persisted, so the count starts again at zero each session.
	/// </summary>
	private int _numTimesViewedMapInThisSession;
	
	void Awake()
	{
		_screen = GetComponent<ScreenBase>();
		NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
		DebugViewManager.OnDebugView += OnDebugView;
		gameObject.SetActive(false);
	}
	
	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return; // All reference will be released after OnDestroy() so no need to do it.
		}
		NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
		DebugViewManager.OnDebugView -= OnDebugView;
	}
	
	void OnDebugView()
	{
		if (GUILayout.Button("Show Follow Us Dialog"))
		{
			_screen.Show();
			// Closes the debug view so the shown dialog isn't covered by it.
			DebugViewManager.isShowingDebug = false;
		}
	}
	
	void OnViewingMap(Notification note)
	{
		_numTimesViewedMapInThisSession++;
		if (_numTimesViewedMapInThisSession >= 2
			&& StatsManager.NumOfLevelsCompleted >= 15
			&& !HasAlreadySeenDialog)
		{
			// The flag is saved before showing, so the dialog won't appear again even if it is
			// closed at once.
			HasAlreadySeenDialog = true;
			_screen.Show();
		}
	}
	
	private bool HasAlreadySeenDialog
	{
		get { return (AVPrefs.GetInt("HasAlreadySeenFollowUsDialog", 0) == 1); }
		set
		{
			AVPrefs.SetInt("HasAlreadySeenFollowUsDialog", value ? 1 : 0);
			AVPrefs.Save();
		}
	}
}
