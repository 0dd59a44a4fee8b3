// Stand-in for UnityEngine.Input and KeyCode (Unity engine): keys pressed or held by the host (Input.Press, Hold, Release), axes, mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32,
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51,
		A = 97, D = 100, E = 101, F = 102, G = 103, H = 104, J = 106, K = 107, Q = 113, S = 115, W = 119, X = 120, Z = 122,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		LeftCommand = 310,
		Mouse0 = 323
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static List<KeyCode> queued = new List<KeyCode>();
		static List<KeyCode> releaseNext = new List<KeyCode>();
		static List<KeyCode> holdNext = new List<KeyCode>();

		public static Vector3 mousePosition = new Vector3(0f, 0f, 0f);

		// host/test-facing: the key goes down on the next frame and up on the one after
		public static void Press(KeyCode key)
		{
			queued.Add(key);
		}

		// host/test-facing: the key goes down on the next frame and stays down until Release
		public static void Hold(KeyCode key)
		{
			holdNext.Add(key);
		}

		// host/test-facing: a held key goes up on the next frame
		public static void Release(KeyCode key)
		{
			releaseNext.Add(key);
		}

		internal static void BeginFrame()
		{
			down.Clear();
			up.Clear();
			foreach (KeyCode k in releaseNext) {
				held.Remove(k);
				up.Add(k);
			}
			releaseNext.Clear();
			foreach (KeyCode k in queued) {
				held.Add(k);
				down.Add(k);
				releaseNext.Add(k);
			}
			queued.Clear();
			foreach (KeyCode k in holdNext) {
				held.Add(k);
				down.Add(k);
			}
			holdNext.Clear();
		}

		internal static void Reset()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			queued.Clear();
			releaseNext.Clear();
			holdNext.Clear();
			mousePosition = new Vector3(0f, 0f, 0f);
		}

		static KeyCode Named(string name)
		{
			KeyCode k;
			return Enum.TryParse(name, true, out k) ? k : KeyCode.None;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Named(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

		// no stick or tilt here
		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}
}
