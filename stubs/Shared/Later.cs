// Shared by the SDK stand-ins (no vendor's code): runs a callback on a later frame, as the real
// SDKs answer from their native side a frame or more after the call. The coroutines run on an
// object named "SDK stand-ins", made again when a scene reset has destroyed it.
using System;
using System.Collections;
using UnityEngine;

internal class StandInRunner : MonoBehaviour
{
	private static StandInRunner _instance;

	public static void Later(Action action)
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("SDK stand-ins");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<StandInRunner>();
		}
		_instance.StartCoroutine(NextFrame(action));
	}

	private static IEnumerator NextFrame(Action action)
	{
		yield return null;
		action();
	}
}
