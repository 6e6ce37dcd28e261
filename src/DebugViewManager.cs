using System;
using UnityEngine;

/// <summary>
/// The cheat panel. While it is open, every part of the game that subscribed to OnDebugView draws
/// its buttons in it; a part closes the panel by clearing isShowingDebug.
/// </summary>
public class DebugViewManager : MonoBehaviour
{
	public static event Action OnDebugView;
	public static bool isShowingDebug;

	void OnGUI()
	{
		if (!isShowingDebug)
		{
			if (GUILayout.Button("Debug"))
			{
				isShowingDebug = true;
			}
			return;
		}

		if (GUILayout.Button("Close"))
		{
			isShowingDebug = false;
			return;
		}

		if (OnDebugView != null)
		{
			OnDebugView();
		}
	}
}
