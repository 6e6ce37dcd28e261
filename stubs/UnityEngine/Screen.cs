// Stand-in for UnityEngine.Screen and ScreenOrientation: a 720 x 1280 portrait phone screen.
namespace UnityEngine
{
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

	public static class Screen
	{
		public static int width => 720;
		public static int height => 1280;
		public static float dpi => 320f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}
}
