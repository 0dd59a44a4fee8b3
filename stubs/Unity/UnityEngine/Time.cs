// Stand-in for UnityEngine.Time (Unity engine): clocks driven by PlayerLoop.
namespace UnityEngine
{
	public static class Time
	{
		/// <summary>
		/// Clocks move only when PlayerLoop runs a frame, unlike Unity's real-time clock.
		/// </summary>
		internal static double timeValue;
		internal static double fixedTimeValue;
		internal static float deltaValue;
		internal static bool inFixedStep;
		internal static int frame;

		public static float deltaTime {
			get { return inFixedStep ? fixedDeltaTime : deltaValue; }
		}

		public static float time {
			get { return inFixedStep ? (float)fixedTimeValue : (float)timeValue; }
		}

		public static float fixedDeltaTime = 0.02f;

		internal static void Reset()
		{
			timeValue = 0;
			fixedTimeValue = 0;
			deltaValue = 0f;
			inFixedStep = false;
			frame = 0;
			fixedDeltaTime = 0.02f;
		}
	}
}
