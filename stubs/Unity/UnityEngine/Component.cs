// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): life cycle by method name, coroutines, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject {
			get { return gameObjectValue; }
			internal set { gameObjectValue = value; }
		}

		public Transform transform {
			get { return gameObjectValue.transformValue; }
		}

		public override string name {
			get { return gameObjectValue.name; }
			set { gameObjectValue.name = value; }
		}

		// called whenever activation may have changed; behaviours override it
		internal virtual void Sync()
		{
		}

		public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
		public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, SendMessageOptions options) { gameObjectValue.SendMessage(methodName, options); }

		public Renderer renderer { get { return gameObjectValue.renderer; } }
		public Rigidbody rigidbody { get { return gameObjectValue.rigidbody; } }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled {
			get { return enabledValue; }
			set {
				if (enabledValue == value)
					return;
				enabledValue = value;
				Sync();
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		static Dictionary<(Type, string, bool), MethodInfo> methodCache = new Dictionary<(Type, string, bool), MethodInfo>();

		internal bool awoken;
		internal bool live;
		internal bool started;
		internal List<Coroutine> routines = new List<Coroutine>();

		internal override void Sync()
		{
			if (destroyed || gameObjectValue.pending || gameObjectValue.template)
				return;
			if (!gameObjectValue.activeInHierarchy) {
				Disable();
				return;
			}
			if (!awoken) {
				awoken = true;
				PlayerLoop.behaviours.Add(this);
				Message("Awake");
				if (destroyed)
					return;
			}
			bool want = enabledValue && gameObjectValue.activeInHierarchy;
			if (want && !live) {
				live = true;
				Message("OnEnable");
			} else if (!want && live) {
				live = false;
				Message("OnDisable");
			}
		}

		// OnDisable if enabled; a deactivated object also loses its coroutines
		internal void Disable()
		{
			if (live) {
				live = false;
				Message("OnDisable");
			}
			if (!gameObjectValue.activeInHierarchy || destroyed)
				StopAllCoroutines();
		}

		// OnDestroy for a behaviour that woke up; then it is gone
		internal void Finish()
		{
			StopAllCoroutines();
			if (awoken && !destroyed) {
				Message("OnDestroy");
				StopAllCoroutines();
			}
			PlayerLoop.behaviours.Remove(this);
			destroyed = true;
		}

		internal void Message(string method)
		{
			MethodInfo m = FindMethod(GetType(), method, false);
			if (m != null)
				Call(m, null);
		}

		// the most derived method of that name, private or public; lifecycle ones take no parameter
		internal static MethodInfo FindMethod(Type type, string name, bool withArgument)
		{
			(Type, string, bool) key = (type, name, withArgument);
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsAbstract && m.GetParameters().Length <= (withArgument ? 1 : 0) && !m.ContainsGenericParameters) {
						found = m;
						break;
					}
			methodCache[key] = found;
			return found;
		}

		// runs a game callback; an exception is logged and the loop goes on, as in Unity
		internal void Call(MethodInfo m, object[] args)
		{
			object result;
			try {
				result = m.Invoke(this, args);
			} catch (TargetInvocationException e) {
				PlayerLoop.LogException(e.InnerException);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null)
				StartCoroutine(routine);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartRoutine(routine);
		}

		/// <summary>
		/// Unity also has StopCoroutine(string) for coroutines started by name; this stub has none,
		/// so they stop only through the returned Coroutine or StopAllCoroutines.
		/// </summary>
		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FindMethod(GetType(), methodName, true);
			if (m == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			IEnumerator routine;
			try {
				routine = (IEnumerator)m.Invoke(this, args);
			} catch (TargetInvocationException e) {
				PlayerLoop.LogException(e.InnerException);
				return null;
			}
			return StartRoutine(routine);
		}

		Coroutine StartRoutine(IEnumerator routine)
		{
			if (!gameObjectValue.activeInHierarchy || destroyed) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			routines.Add(c);
			PlayerLoop.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.root == routine)
					c.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines.ToArray())
				c.Stop();
		}
	}
}
