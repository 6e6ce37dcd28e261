// Stand-in for UnityEngine.Application and its enums: an Android player on a local network.
using System;
using System.IO;
namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42 }

	public static class Application
	{
		static string _tempData;

		// The folder named by PERSISTENT_DATA_PATH, else a fresh temporary folder for this process.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(dir))
				{
					if (_tempData == null)
						_tempData = Directory.CreateTempSubdirectory("persistent").FullName;
					dir = _tempData;
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		// Reachable unless the player loop's `offline` command took the device off the network.
		public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage => SystemLanguage.English;

		public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

		public static void ExternalCall(string functionName, params object[] args) =>
			Debug.Log("Application.ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
	}
}
