// Stand-in for UnityEngine (engine core): Resources - text files from a Resources folder, prefabs from the prefab table, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes = new byte[0];
		public TextAsset() { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, string> s_Table;

		internal static void ClearCache()
		{
			foreach (GameObject go in s_Prefabs.Values) Engine.DestroyNow(go);
			s_Prefabs.Clear();
			s_Table = null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			if (type == typeof(GameObject)) return LoadPrefab(path);
			if (type == typeof(Object))
			{
				Object o = LoadText(path);
				return o != null ? o : LoadPrefab(path);
			}
			if (typeof(TextAsset).IsAssignableFrom(type)) return LoadText(path);
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = LoadPrefab(path);
				return go == null ? null : go.GetComponent(type);
			}
			if (type.IsAbstract) return null;
			Object blank = (Object)Activator.CreateInstance(type, true);
			blank.name = Path.GetFileName(path);
			return blank;
		}

		/// <summary>Sprites (art) under the path: one blank placeholder.</summary>
		public static T[] LoadAll<T>(string path) where T : Object { return typeof(T) == typeof(Sprite) ? new T[] { Load<T>(path) } : new T[0]; }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			r.m_Progress = 1f;
			r.m_Done = true;
			return r;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Progress = 1f, m_Done = true }; }
		public static void UnloadAsset(Object assetToUnload) { }

		static TextAsset LoadText(string path)
		{
			string full = Path.Combine(Engine.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string file = null;
			if (File.Exists(full)) file = full;
			else
				foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
					if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta")) { file = f; break; }
			if (file == null) return null;
			TextAsset t = new TextAsset(File.ReadAllBytes(file));
			t.name = Path.GetFileNameWithoutExtension(file);
			return t;
		}

		/// <summary>The prefab asset of that name from prefabs.txt ("Name: Full.Type, Other.Type[; child: Type, ...]" a line), built once.
		/// It is a template: its components never run; Instantiate makes live copies.</summary>
		internal static GameObject LoadPrefab(string path)
		{
			GameObject go;
			if (s_Prefabs.TryGetValue(path, out go) && Object.Alive(go)) return go;
			if (s_Table == null) s_Table = ReadTable();
			string types;
			if (!s_Table.TryGetValue(path, out types)) return null;
			Engine.s_MakingAssets++;
			try
			{
				go = new GameObject(Path.GetFileName(path));
				go.m_Asset = true;
				string[] parts = types.Split(';');
				GameObject[] objects = new GameObject[parts.Length];
				objects[0] = go;
				// "; child: Type, Type" gives a child of that name (the object of the root's field of that name; "; field[0]: Type"
				// the first element of an array field).
				for (int i = 1; i < parts.Length; i++)
				{
					int c = parts[i].IndexOf(':');
					objects[i] = new GameObject(parts[i].Substring(0, c).Trim());
					objects[i].transform.SetParent(go.transform, false);
					parts[i] = parts[i].Substring(c + 1);
				}
				for (int i = 0; i < parts.Length; i++)
				{
					string[] hook = parts[i].Split(new[] { "->" }, StringSplitOptions.None);
					AddComponents(objects[i], hook[0], path);
					if (hook.Length > 1) Hook(objects[i], hook[1].Trim(), path);
				}
				Engine.FillTree(go, new List<GameObject>());
			}
			finally { Engine.s_MakingAssets--; }
			s_Prefabs[path] = go;
			return go;
		}

		static void AddComponents(GameObject go, string types, string path)
		{
			foreach (string tn in types.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Type t = Engine.FindType(tn.Trim());
				if (t == null) Debug.LogError("Prefab '" + path + "': no type " + tn.Trim());
				else go.AddComponent(t);
			}
		}

		/// <summary>"Types -> Method": the object's Button calls Method of a component of that object, else of the root, as the
		/// prefab's persistent onClick listener; "-> Method(2)" calls Method(int) with that argument.</summary>
		static void Hook(GameObject go, string method, string path)
		{
			UI.Button button = go.GetComponent<UI.Button>();
			string[] call = method.Split('(', ')');
			foreach (GameObject owner in new[] { go, go.transform.root.gameObject })
				foreach (Component c in owner.GetComponents<Component>())
				{
					System.Reflection.MethodInfo m = c is UI.Button ? null : c.GetType().GetMethod(call[0].Trim(), call.Length > 1 ? new[] { typeof(int) } : Type.EmptyTypes);
					if (button == null || m == null) continue;
					if (call.Length > 1)
						UnityEditor.Events.UnityEventTools.AddIntPersistentListener(button.onClick, (Events.UnityAction<int>)Delegate.CreateDelegate(typeof(Events.UnityAction<int>), c, m), int.Parse(call[1]));
					else
						UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, (Events.UnityAction)Delegate.CreateDelegate(typeof(Events.UnityAction), c, m));
					return;
				}
			Debug.LogError("Prefab '" + path + "': no Button on " + go.name + " or no method " + method);
		}

		static Dictionary<string, string> ReadTable()
		{
			Dictionary<string, string> table = new Dictionary<string, string>();
			string file = Path.Combine(Engine.ResourcesPath, "prefabs.txt");
			if (!File.Exists(file)) return table;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				int i = line.IndexOf(':');
				if (line.Length == 0 || line.StartsWith("#") || i < 0) continue;
				table[line.Substring(0, i).Trim()] = line.Substring(i + 1);
			}
			return table;
		}
	}

	public static partial class Engine
	{
		static string s_ResourcesPath;

		/// <summary>The Resources folder (default: "Resources" next to the running assembly).</summary>
		public static string ResourcesPath
		{
			get { return s_ResourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_ResourcesPath = value; Resources.ClearCache(); }
		}

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		/// <summary>A type by full name in any loaded assembly.</summary>
		public static Type FindType(string fullName)
		{
			Type t;
			if (s_Types.TryGetValue(fullName, out t)) return t;
			// The assemblies loaded beside the engine first (a test may load the game more than once, each in its own context).
			var here = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Engine).Assembly);
			foreach (System.Reflection.Assembly a in here.Assemblies)
			{
				t = a.GetType(fullName);
				if (t != null) break;
			}
			if (t == null)
				foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					t = a.GetType(fullName);
					if (t != null) break;
				}
			if (t != null) s_Types[fullName] = t;
			return t;
		}
	}
}
