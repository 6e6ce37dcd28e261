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

		public static string dataPath => AppContext.BaseDirectory;
		public static string temporaryCachePath => Path.GetTempPath();
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isMobilePlatform => true;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static string version => "1.0";
		public static string identifier => "com.example.wordgame";
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

		public static void ExternalCall(string functionName, params object[] args) =>
			Debug.Log("Application.ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");

		public static void Quit() => Debug.Log("Application.Quit");
	}
}
