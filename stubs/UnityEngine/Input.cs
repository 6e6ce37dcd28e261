// Stand-in for UnityEngine.Input, fed by the player loop's commands (`key <KeyCode>`).
// No pointer is held between commands: clicks and drags arrive as messages; a drag moves
// mousePosition by its delta between the press and the drag.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		G = 103
	}

	public static class Input
	{
		static KeyCode _key;
		static int _keyFrame = -1;

		internal static void PressKey(KeyCode key)
		{
			_key = key;
			_keyFrame = Time.frameCount + 1;
		}

		internal static void Reset()
		{
			_keyFrame = -1;
			mousePosition = Vector3.zero;
		}

		public static bool GetKeyDown(KeyCode key) => key == _key && Time.frameCount == _keyFrame;


		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static Vector3 mousePosition { get; internal set; }
		public static int touchCount => 0;
	}
}
