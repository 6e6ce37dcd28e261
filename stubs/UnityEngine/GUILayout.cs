// Stand-in for UnityEngine.GUI, GUILayout and GUILayoutOption: the immediate-mode debug GUI. Nothing
// renders; a button is pressed only through Press (the player's command), fields keep their text.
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

		static string _pressed;

		// Stand-in only: the player presses the button with this text; the next OnGUI drawing it sees
		// the press.
		public static void Press(string text) => _pressed = text;

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			if (text.Trim() != _pressed || !GUI.enabled) return false;
			_pressed = null;
			return true;
		}
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
	}
}
