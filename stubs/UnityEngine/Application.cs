// Stand-in for UnityEngine.Application and its enums: an Android player on a local network.
using System;
using System.IO;
namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = Hugarian
	}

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
