// Stand-in for UnityEngine.GUI, GUILayout and GUILayoutOption: the immediate-mode debug GUI. Nothing
// renders and nothing can be clicked, so buttons are never pressed and fields keep their text.
namespace UnityEngine
{
	public class GUILayoutOption
	{
	}

	public static class GUI
	{
		public static bool enabled { get; set; } = true;
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();

		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
	}
}
