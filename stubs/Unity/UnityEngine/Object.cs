// Stand-in for UnityEngine.Object (Unity engine): names, "destroyed == null", Instantiate (hierarchy clone), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		/// <summary>
		/// Reading or writing the name of a destroyed object still works in this stub and returns
		/// the last name, whereas Unity throws a MissingReferenceException for it.
		/// </summary>
		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object o)
		{
			if (o != null && !(o is Object))
				return false;
			return this == (Object)o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static Object Instantiate(Object original)
		{
			GameObject go = Owner(original);
			if (go == null) {
				Object copy = (Object)original.MemberwiseClone();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			return Cloner.Clone(original, go, go.transform.position, go.transform.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject go = Owner(original);
			if (go == null)
				return Instantiate(original);
			return Cloner.Clone(original, go, position, rotation);
		}

		static GameObject Owner(Object original)
		{
			if ((object)original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Component comp = original as Component;
			return comp != null ? comp.gameObject : original as GameObject;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.destroyed)
				return;
			PlayerLoop.ScheduleDestroy(obj, Time.timeValue + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null || obj.destroyed)
				return;
			DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
				go.DestroyHierarchy();
			else if (comp is Transform)
				Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
			else if (comp != null)
				comp.gameObject.RemoveComponent(comp);
			else
				obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component comp = target as Component;
			if (comp != null)
				go = comp.gameObject;
			if (go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}
	}

	// Copies a GameObject hierarchy as Instantiate does: same components, their field values, references inside the copy remapped.
	static class Cloner
	{
		static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		// the copy of original (a GameObject or one of its components) as Instantiate answers it; the copy wakes up if active
		internal static Object Clone(Object original, GameObject go, Vector3 position, Quaternion rotation)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> made = new List<GameObject>();
			GameObject.building++;
			try {
				GameObject root = CopyObjects(go, null, map, made);
				root.name = go.name + "(Clone)";
				root.transform.localPosition = position;
				root.transform.localRotation = rotation;
				foreach (KeyValuePair<object, object> pair in map) {
					Component from = pair.Key as Component;
					if (from != null && !(from is Transform))
						CopyFields(from, (Component)pair.Value, map);
				}
			} finally {
				GameObject.building--;
			}
			GameObject.Introduce(made);
			return (Object)map[original];
		}

		static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<object, object> map, List<GameObject> made)
		{
			GameObject copy = new GameObject(original.name);
			made.Add(copy);
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.layer = original.layer;
			copy.tag = original.tag;
			copy.activeSelfValue = original.activeSelf;
			if (parent != null)
				copy.transform.SetParentRaw(parent);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components) {
				if (c is Transform || c.destroyed)
					continue;
				Component n = copy.AttachNew(c.GetType());
				Behaviour b = c as Behaviour;
				if (b != null)
					((Behaviour)n).enabledValue = b.enabledValue;
				map[c] = n;
			}
			for (int i = 0; i < original.transform.childCount; i++)
				CopyObjects(original.transform.GetChild(i).gameObject, copy.transform, map, made);
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		// Instance fields of the component's own classes (down to the engine's base classes), less events and caches Unity would not copy.
		internal static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list))
				return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || !Copyable(f.FieldType))
						continue;
					list.Add(f);
				}
			}
			fieldCache[type] = list;
			return list;
		}

		static bool Copyable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer)
				return false;
			if (t.IsValueType)
				return true;
			if (t.IsArray)
				return Copyable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Copyable(t.GetGenericArguments()[0]);
			return t.IsSerializable && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null;
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null)
				return null;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType)
				return v;
			object mapped;
			if (v is Object)
				return map.TryGetValue(v, out mapped) ? mapped : v;
			if (t.IsArray) {
				Array src = (Array)v;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					dst.SetValue(CopyValue(src.GetValue(i), map), i);
				return dst;
			}
			if (v is IList) {
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
					dst.Add(CopyValue(e, map));
				return dst;
			}
			object copy = Activator.CreateInstance(t);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && Copyable(f.FieldType))
						f.SetValue(copy, CopyValue(f.GetValue(v), map));
			return copy;
		}
	}
}
