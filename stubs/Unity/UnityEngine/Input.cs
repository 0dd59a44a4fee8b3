// Stand-in for UnityEngine.Input and KeyCode (Unity engine): keys pressed by the host (Input.Press), axes, mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		LeftCommand = 310,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static List<KeyCode> queued = new List<KeyCode>();
		static List<KeyCode> releaseNext = new List<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition = new Vector3(0f, 0f, 0f);

		// host/test-facing: the key goes down on the next frame and up on the one after
		public static void Press(KeyCode key)
		{
			queued.Add(key);
		}

		// host/test-facing: what GetAxis answers for that axis
		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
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
		}

		internal static void Reset()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			queued.Clear();
			releaseNext.Clear();
			axes.Clear();
			mousePosition = new Vector3(0f, 0f, 0f);
		}

		static KeyCode Named(string name)
		{
			KeyCode k;
			if (name == "space")
				return KeyCode.Space;
			if (name.Length == 1 && char.IsDigit(name[0]))
				return KeyCode.Alpha0 + (name[0] - '0');
			name = name.Replace(" ", "");
			if (Enum.TryParse(name, true, out k) || Enum.TryParse(name + "Arrow", true, out k))
				return k;
			return KeyCode.None;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Named(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Named(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Named(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}
	}
}
