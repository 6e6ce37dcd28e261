// Stand-in for UnityEngine.SystemInfo: fixed values describing this (local) device.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel => "Local Device";
		public static string operatingSystem => "Android OS 7.0 / API-24";
	}
}
