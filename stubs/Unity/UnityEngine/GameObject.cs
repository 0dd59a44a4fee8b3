// Stand-in for UnityEngine.GameObject (Unity engine): components, activation (Awake/OnEnable/OnDisable), messages, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		// every live GameObject of the scene, in creation order (prefab templates are not in it)
		internal static List<GameObject> all = new List<GameObject>();
		// > 0 while a layout or a clone is being built: its objects wake up together afterwards
		internal static int building;
		internal static bool makingTemplate;

		internal List<Component> components = new List<Component>();
		internal Transform transformValue;
		internal bool activeSelfValue = true;
		internal bool pending;
		internal bool template;
		internal bool keepOnLoad;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			transformValue = new Transform();
			transformValue.gameObject = this;
			components.Add(transformValue);
			if (building > 0) {
				pending = true;
				template = makingTemplate;
			} else {
				all.Add(this);
			}
		}

		public Transform transform {
			get { return transformValue; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeSelf {
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy {
			get {
				if (destroyed || template || !activeSelfValue)
					return false;
				Transform p = transformValue.parent;
				return (object)p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
				return;
			activeSelfValue = value;
			SyncTree();
		}

		// brings every behaviour of this hierarchy in line with its activation (Awake, OnEnable, OnDisable)
		internal void SyncTree()
		{
			if (pending || template || destroyed)
				return;
			foreach (Component c in components.ToArray())
				c.Sync();
			foreach (Transform child in transformValue.children.ToArray())
				child.gameObject.SyncTree();
		}

		// objects built by a layout or a clone join the scene and wake up, parents first
		internal static void Introduce(List<GameObject> made)
		{
			foreach (GameObject go in made) {
				go.pending = false;
				if (!go.template)
					all.Add(go);
			}
			foreach (GameObject go in made)
				if (!go.template && !go.destroyed)
					foreach (Component c in go.components.ToArray())
						c.Sync();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			Component c = AttachNew(componentType);
			c.Sync();
			return c;
		}

		internal Component AttachNew(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				mb.Disable();
				mb.Finish();
			}
			components.Remove(c);
			c.destroyed = true;
		}

		internal void DestroyHierarchy()
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(tree);
			foreach (GameObject go in tree)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour)
						((MonoBehaviour)c).Disable();
			foreach (GameObject go in tree)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour)
						((MonoBehaviour)c).Finish();
			transformValue.SetParentRaw(null);
			foreach (GameObject go in tree) {
				foreach (Component c in go.components)
					c.destroyed = true;
				go.destroyed = true;
				all.Remove(go);
			}
		}

		void Collect(List<GameObject> tree)
		{
			tree.Add(this);
			foreach (Transform child in transformValue.children)
				child.gameObject.Collect(tree);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			Component[] found = GetComponentsInChildren(type, false);
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			CollectComponents(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		void CollectComponents(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy && !template)
				return;
			if (!includeInactive && !activeSelfValue)
				return;
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					found.Add(c);
			foreach (Transform child in transformValue.children)
				child.gameObject.CollectComponents(type, includeInactive, found);
		}

		static T[] Cast<T>(Component[] found)
		{
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++)
				result[i] = (T)(object)found[i];
			return result;
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// calls the named method (any access, inherited too) on every script of this object, as Unity messages do
		internal bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy)
				return false;
			bool handled = false;
			foreach (Component c in components.ToArray()) {
				if (c.destroyed || !(c is MonoBehaviour))
					continue;
				MethodInfo m = MonoBehaviour.FindMethod(c.GetType(), methodName, true);
				if (m == null)
					continue;
				handled = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1)
					args = new object[] { value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value };
				((MonoBehaviour)c).Call(m, args);
			}
			return handled;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/")) {
				string path = name.TrimStart('/');
				int cut = path.IndexOf('/');
				string rootName = cut < 0 ? path : path.Substring(0, cut);
				foreach (GameObject go in all) {
					if (go.destroyed || (object)go.transformValue.parent != null || go.name != rootName)
						continue;
					Transform t = cut < 0 ? go.transformValue : go.transformValue.Find(path.Substring(cut + 1));
					if ((object)t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in all)
				if (!go.destroyed && go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
		/// an exception for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in all)
				if (!go.destroyed && go.tag == tag && go.activeInHierarchy)
					found.Add(go);
			return found.ToArray();
		}

		public Renderer renderer {
			get { return GetComponent<Renderer>(); }
		}

		public ParticleSystem particleSystem {
			get { return GetComponent<ParticleSystem>(); }
		}

		public Rigidbody rigidbody {
			get { return GetComponent<Rigidbody>(); }
		}
	}
}
