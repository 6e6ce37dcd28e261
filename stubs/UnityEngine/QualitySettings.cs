// Stand-in for UnityEngine.QualitySettings: holds the chosen quality level (nothing renders).
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int _level;

		public static void SetQualityLevel(int index) => _level = index;
		public static int GetQualityLevel() => _level;
	}
}
