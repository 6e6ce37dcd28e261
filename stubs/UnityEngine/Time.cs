// Stand-in for UnityEngine.Time: simulated time; each frame of the player loop advances a fixed step.
namespace UnityEngine
{
	public static class Time
	{
		internal const double Step = 1.0 / 30.0;
		internal static double _time, _unscaledTime, _fixedTime;
		internal static bool _inFixedUpdate;
		static float _timeScale = 1f;

		public static float time => (float)(_inFixedUpdate ? _fixedTime : _time);
		/// <summary>
		/// Unlike Unity, which measures real frame time, every frame here lasts Step (1/30 s) times
		/// timeScale.
		/// </summary>
		public static float deltaTime => _inFixedUpdate ? fixedDeltaTime : (float)(Step * _timeScale);
		public static float unscaledDeltaTime => (float)Step;
		public static float realtimeSinceStartup => (float)_unscaledTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }

		public static float timeScale
		{
			get => _timeScale;
			set => _timeScale = System.Math.Max(0f, value);
		}

		internal static void Reset()
		{
			_time = _unscaledTime = _fixedTime = 0;
			_timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
