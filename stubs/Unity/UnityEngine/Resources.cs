// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): text files and prefab layouts under Resources/, blank placeholders for art (sized by a blank picture where one is given).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data;

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public string text {
			get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); }
		}

		public byte[] bytes {
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		static string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
		// prefab templates: out of the scene, never woken; Instantiate clones them
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		static string Root {
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)) {
				GameObject prefab = Prefab(path);
				if (prefab != null)
					return type.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(type);
			}
			if (type.IsAssignableFrom(typeof(TextAsset))) {
				foreach (string ext in textExtensions) {
					string file = Path.Combine(Root, path + ext);
					if (File.Exists(file))
						return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
				}
			}
			if (type == typeof(GameObject) || type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type))
				return null;
			// Where no file matches, any other type gets a blank placeholder here. Unity instead
			// returns null when nothing is stored at the path.
			return Placeholder(path, type);
		}

		static GameObject Prefab(string path)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab) && prefab != null)
				return prefab;
			string file = Path.Combine(Root, path + ".prefab");
			if (!File.Exists(file))
				return null;
			prefab = Layout.Load(file, true);
			prefabs[path] = prefab;
			return prefab;
		}

		// art is not here: a blank object of the asked type, named after the path (an untyped load gets a Texture2D);
		// a texture whose size the game reads has a blank picture of that size, Resources/<path>.png
		static Object Placeholder(string path, Type type)
		{
			if (type.IsAssignableFrom(typeof(Texture2D)))
				type = typeof(Texture2D);
			string key = type.FullName + ":" + path;
			Object o;
			if (placeholders.TryGetValue(key, out o))
				return o;
			string png = Path.Combine(Root, path + ".png");
			o = Blank(type);
			if (o is Texture2D && File.Exists(png))
				((Texture2D)o).LoadImage(File.ReadAllBytes(png));
			if (o == null)
				return null;
			o.name = Path.GetFileName(path);
			placeholders[key] = o;
			return o;
		}

		static Object Blank(Type type)
		{
			List<ConstructorInfo> ctors = new List<ConstructorInfo>(type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
			ctors.Sort((a, b) => a.GetParameters().Length - b.GetParameters().Length);
			foreach (ConstructorInfo c in ctors) {
				ParameterInfo[] ps = c.GetParameters();
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++) {
					Type pt = ps[i].ParameterType;
					if (pt == typeof(int))
						args[i] = 1;
					else if (pt == typeof(string))
						args[i] = "";
					else if (pt.IsValueType)
						args[i] = Activator.CreateInstance(pt);
				}
				try {
					return (Object)c.Invoke(args);
				} catch (Exception) {
				}
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Here the operation is finished when it is returned, unlike Unity, where it runs over
			// later frames.
			AsyncOperation op = new AsyncOperation();
			op.done = true;
			op.progressValue = 1f;
			return op;
		}

		internal static void Reset()
		{
			prefabs.Clear();
			placeholders.Clear();
		}
	}
}
