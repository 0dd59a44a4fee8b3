// Stand-in for UnityEngine.Time (Unity engine): clocks driven by PlayerLoop.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal static double timeValue;
		internal static double unscaledTimeValue;
		internal static double fixedTimeValue;
		internal static float deltaValue;
		internal static float unscaledDeltaValue;
		internal static bool inFixedStep;
		internal static int frame;
		internal static Stopwatch clock = Stopwatch.StartNew();

		public static float deltaTime {
			get { return inFixedStep ? fixedDeltaTime : deltaValue; }
		}

		public static float unscaledDeltaTime {
			get { return unscaledDeltaValue; }
		}

		public static float time {
			get { return inFixedStep ? (float)fixedTimeValue : (float)timeValue; }
		}

		public static float fixedDeltaTime = 0.02f;

		public static float timeScale = 1f;

		public static int frameCount {
			get { return frame; }
		}

		public static float realtimeSinceStartup {
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Reset()
		{
			timeValue = 0;
			unscaledTimeValue = 0;
			fixedTimeValue = 0;
			deltaValue = 0f;
			unscaledDeltaValue = 0f;
			inFixedStep = false;
			frame = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			clock.Restart();
		}
	}
}
