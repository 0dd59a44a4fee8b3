// Host/test-facing player loop of the engine stand-in (not Unity API): Start, FixedUpdate + physics, Update, coroutines, LateUpdate, end of frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		class PendingDestroy
		{
			public Object target;
			public double at;
		}

		// behaviours that woke up and are not destroyed, in waking order
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static List<PendingDestroy> destroys = new List<PendingDestroy>();

		// set by Application.Quit: the game ends after the frame that quit, as on a device
		public static bool quit;

		// destroys every object (DontDestroyOnLoad ones too) and starts the clocks, input and level over; PlayerPrefs are read again
		public static void Reset()
		{
			// again while the teardown makes new objects (an OnDisable starting a coroutine on a new host)
			for (bool destroyed = true; destroyed; ) {
				destroyed = false;
				foreach (GameObject go in GameObject.all.ToArray())
					if (!go.destroyed && (object)go.transform.parent == null) {
						Object.DestroyNow(go);
						destroyed = true;
					}
			}
			GameObject.all.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroys.Clear();
			Resources.Reset();
			Application.Reset();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
			quit = false;
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n && !quit; i++)
				Frame();
		}

		// frames until that much game time has passed, each paced to real time (so that web requests can complete)
		public static void Seconds(float s)
		{
			double end = Time.timeValue + s;
			while (Time.timeValue < end - 0.00001 && !quit)
				PacedFrame();
		}

		// frames (paced to real time) until done answers true or realSeconds have passed; answers done()
		public static bool Until(Func<bool> done, float realSeconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done()) {
				if (watch.Elapsed.TotalSeconds >= realSeconds)
					return false;
				PacedFrame();
			}
			return true;
		}

		static float FrameStep()
		{
			return Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;
		}

		static void PacedFrame()
		{
			Stopwatch watch = Stopwatch.StartNew();
			Frame();
			int rest = (int)(FrameStep() * 1000f - watch.ElapsedMilliseconds);
			if (rest > 0)
				Thread.Sleep(rest);
		}

		public static void Frame()
		{
			float dt = FrameStep();
			Time.frame++;
			Time.deltaValue = dt;
			Time.timeValue += Time.deltaValue;
			Input.BeginFrame();

			RunStarts();
			while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue + 0.00001) {
				Time.fixedTimeValue += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try {
					Each("FixedUpdate");
					Physics.Simulate(Time.fixedDeltaTime);
					foreach (Coroutine c in coroutines.ToArray())
						if (!c.done && c.waitFor is WaitForFixedUpdate)
							c.Step();
				} finally {
					Time.inFixedStep = false;
				}
			}
			Each("Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (c.Ready())
					c.Step();
			Each("LateUpdate");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.waitFor is WaitForEndOfFrame)
					c.Step();

			foreach (PendingDestroy d in destroys.ToArray())
				if (d.at <= Time.timeValue + 0.00001) {
					destroys.Remove(d);
					Object.DestroyNow(d.target);
				}
			Application.CarryOutLoads();
		}

		// Start for enabled behaviours that have not started yet (also those that appear while Starts run)
		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++) {
				bool any = false;
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (b.live && !b.started && !b.destroyed) {
						b.started = true;
						any = true;
						b.Message("Start");
					}
				if (!any)
					return;
			}
		}

		static void Each(string method)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.live && b.started && !b.destroyed)
					b.Message(method);
		}

		internal static void ScheduleDestroy(Object target, double at)
		{
			PendingDestroy d = new PendingDestroy();
			d.target = target;
			d.at = at;
			destroys.Add(d);
		}

		internal static void LogException(Exception e)
		{
			Debug.LogException(e);
		}
	}
}
