/*
 * Reads the android_id secure setting through the current activity's content resolver; these JNI
 * calls need an Android player.
 */
using UnityEngine;

/// <summary>
/// Device facts read through the Android bridge.
/// </summary>
public static class NativeUtils
{
	public static string GetAndroidID()
	{
		AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject content = activity.Call<AndroidJavaObject>("getContentResolver");
		// Settings$Secure is the JNI name of the nested class Settings.Secure.
		AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
		return secure.CallStatic<string>("getString", content, "android_id");
	}
}
