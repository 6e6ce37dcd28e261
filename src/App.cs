using UnityEngine;

/// <summary>
/// Knows when the application is quitting, so OnDisable/OnDestroy handlers can skip their cleanup.
/// </summary>
public class App : MonoBehaviour
{
	public static bool isQuitting;

	private void OnApplicationQuit()
	{
		isQuitting = true;
	}
}
