// Stand-in for UnityEngine.Input, fed by the player loop's commands (`key <KeyCode>`).
// No pointer is held between commands: clicks and drags arrive as messages.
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

		internal static void Reset() => _keyFrame = -1;

		public static bool GetKeyDown(KeyCode key) => key == _key && Time.frameCount == _keyFrame;


		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static Vector3 mousePosition => Vector3.zero;
		public static int touchCount => 0;
	}
}
