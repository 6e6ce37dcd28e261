// Stand-in for UnityEngine.Screen: a 720 x 1280 portrait phone screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width => 720;
		public static int height => 1280;
	}
}
