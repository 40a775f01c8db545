// Stand-in for UnityEngine (engine core): the host's part - frame loop, lifecycle messages, destroy, scenes, entry points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Entry points of the stand-in for the player and tests (not a Unity API).</summary>
	public static partial class Engine
	{
		/// <summary>Game time that one frame advances (seconds).</summary>
		public const float FrameTime = 1f / 30f;

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static int s_MakingAssets;
		internal static int s_Suspend;
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static readonly List<string> s_LoadedScenes = new List<string>();
		static readonly List<SceneLoad> s_SceneLoads = new List<SceneLoad>();

		/// <summary>Invoked once a frame after Update and coroutines, before LateUpdate.</summary>
		public static event Action OnFrame;

		/// <summary>True after Application.Quit or Engine.Quit.</summary>
		public static bool QuitRequested { get; private set; }

		/// <summary>The URLs that Application.OpenURL was given, in order.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>The active root objects of the live scene(s).</summary>
		public static List<GameObject> Roots
		{
			get
			{
				List<GameObject> l = new List<GameObject>();
				foreach (GameObject go in s_Objects)
					if (go.m_Transform.m_Parent == null && go.IsLive && go.m_ActiveSelf && go.hideFlags == HideFlags.None) l.Add(go);
				return l;
			}
		}

		/// <summary>Path of an object from its root ("Canvas/Panel/Button").</summary>
		public static string PathOf(GameObject go)
		{
			string p = go.name;
			for (Transform t = go.m_Transform.m_Parent; t != null; t = t.m_Parent) p = t.name + "/" + p;
			return p;
		}

		/// <summary>The live object at a path from a root ("Canvas/Panel/Button"), active or not; null if none.</summary>
		public static GameObject Find(string path)
		{
			path = path.Trim('/');
			int i = path.IndexOf('/');
			string rootName = i < 0 ? path : path.Substring(0, i);
			foreach (GameObject go in s_Objects)
			{
				if (go.m_Transform.m_Parent != null || !go.IsLive || go.name != rootName) continue;
				if (i < 0) return go;
				Transform t = go.m_Transform.Find(path.Substring(i + 1));
				if (t != null) return t.gameObject;
			}
			return null;
		}

		public static void SetDataFolder(string path)
		{
			System.IO.Directory.CreateDirectory(path);
			Application.s_PersistentDataPath = path;
			Application.s_TemporaryCachePath = System.IO.Path.Combine(path, "cache");
			System.IO.Directory.CreateDirectory(Application.s_TemporaryCachePath);
			PlayerPrefs.Unload();
		}

		/// <summary>Declares a scene: a callback that builds its root objects (their serialized fields are filled after it).</summary>
		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		/// <summary>Puts a behaviour on the state of that name in the animator's controller, as the animation asset does.</summary>
		public static void AddStateBehaviour(Animator animator, string state, StateMachineBehaviour behaviour)
		{
			animator.m_StateNames.Add(state);
			animator.m_StateBehaviours.Add(behaviour);
		}

		/// <summary>Loads a registered scene at once (replacing the current one unless additive).</summary>
		public static void LoadScene(string name, bool additive = false) { BuildScene(name, additive); }

		/// <summary>Runs frames for that much game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
			for (int i = 0; i < frames && !QuitRequested; i++) Step();
		}

		/// <summary>Runs one frame.</summary>
		/// <summary>The key goes down for one frame (Input.GetKeyDown), as a finger on the device's key.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.s_Down = key;
			try { Step(); }
			finally { Input.s_Down = KeyCode.None; }
		}

		public static void Step()
		{
			Time.Advance();
			foreach (SceneLoad op in s_SceneLoads.ToArray()) op.Tick();
			s_SceneLoads.RemoveAll(op => op.isDone);
			MonoBehaviour[] all = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in all)
				if (b.m_Enabled && !b.m_Started && !b.m_Destroyed)
				{
					b.m_Started = true;
					Call(b, Messages(b).Start, null);
				}
			foreach (MonoBehaviour b in all)
				if (b.m_Enabled && b.m_Started && !b.m_Destroyed && Messages(b).Update != null) Call(b, Messages(b).Update, null);
			RunCoroutines(false);
			Action f = OnFrame;
			if (f != null)
			{
				try { f(); } catch (Exception e) { Debug.LogException(e); }
			}
			foreach (MonoBehaviour b in all)
				if (b.m_Enabled && b.m_Started && !b.m_Destroyed && Messages(b).LateUpdate != null) Call(b, Messages(b).LateUpdate, null);
			RunCoroutines(true);
			ProcessDestroys();
		}

		/// <summary>OnApplicationQuit on every live behaviour, then saves PlayerPrefs.</summary>
		public static void Quit()
		{
			if (QuitRequested) return;
			QuitRequested = true;
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Awoken && !b.m_Destroyed && Messages(b).OnApplicationQuit != null) Call(b, Messages(b).OnApplicationQuit, null);
			PlayerPrefs.Save();
		}

		/// <summary>OnApplicationPause(paused) on every live behaviour.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (!b.m_Awoken || b.m_Destroyed || !b.isActiveAndEnabled) continue;
				Call(b, Messages(b).OnApplicationPause, new object[] { paused });
			}
		}

		// ---- lifecycle ----

		internal sealed class MessageSet
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;
		}
		static readonly Dictionary<Type, MessageSet> s_Messages = new Dictionary<Type, MessageSet>();
		static readonly Type[] s_Bool = { typeof(bool) };

		internal static MessageSet Messages(MonoBehaviour b)
		{
			Type t = b.GetType();
			MessageSet m;
			if (!s_Messages.TryGetValue(t, out m))
			{
				m = new MessageSet
				{
					Awake = FindMethod(t, "Awake", Type.EmptyTypes),
					OnEnable = FindMethod(t, "OnEnable", Type.EmptyTypes),
					Start = FindMethod(t, "Start", Type.EmptyTypes),
					Update = FindMethod(t, "Update", Type.EmptyTypes),
					LateUpdate = FindMethod(t, "LateUpdate", Type.EmptyTypes),
					OnDisable = FindMethod(t, "OnDisable", Type.EmptyTypes),
					OnDestroy = FindMethod(t, "OnDestroy", Type.EmptyTypes),
					OnApplicationPause = FindMethod(t, "OnApplicationPause", s_Bool),
					OnApplicationQuit = FindMethod(t, "OnApplicationQuit", Type.EmptyTypes),
				};
				s_Messages[t] = m;
			}
			return m;
		}

		/// <summary>A message method by name as Unity finds it: any visibility, the most derived declaration first.</summary>
		internal static MethodInfo FindMethod(Type t, string name, Type[] args)
		{
			for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
			{
				MethodInfo m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				if (m != null) return m;
			}
			return null;
		}

		/// <summary>Calls a message; an IEnumerator result runs as a coroutine; exceptions are logged, as Unity does.</summary>
		internal static void Call(MonoBehaviour b, MethodInfo m, object[] args)
		{
			if (m == null) return;
			try
			{
				IEnumerator e = m.Invoke(b, args) as IEnumerator;
				if (e != null) StartCoroutine(b, e, m.Name);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.m_GameObject = go;
			go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) s_Behaviours.Add(mb);
		}

		/// <summary>AddComponent on an active live object: Awake and OnEnable at once.</summary>
		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || s_Suspend > 0 || !c.m_GameObject.IsLive || !c.m_GameObject.activeInHierarchy) return;
			mb.m_Awoken = true;
			Call(mb, Messages(mb).Awake, null);
			if (mb.m_EnabledFlag && !mb.m_Destroyed && !mb.m_Enabled && c.m_GameObject.activeInHierarchy) EnableBehaviour(mb);
		}

		internal static void EnableBehaviour(MonoBehaviour mb)
		{
			mb.m_Enabled = true;
			Call(mb, Messages(mb).OnEnable, null);
		}

		internal static void DisableBehaviour(MonoBehaviour mb, bool stopCoroutines)
		{
			if (stopCoroutines) StopCoroutines(mb, null, null, null);
			if (!mb.m_Enabled) return;
			mb.m_Enabled = false;
			Call(mb, Messages(mb).OnDisable, null);
		}

		/// <summary>The object became active in the hierarchy: Awake (first time) and OnEnable down the tree.</summary>
		internal static void Activate(GameObject go)
		{
			if (s_Suspend > 0 || go.m_Destroyed || !go.activeInHierarchy || !go.IsLive) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				if (!mb.m_Awoken)
				{
					mb.m_Awoken = true;
					Call(mb, Messages(mb).Awake, null);
				}
				if (mb.m_EnabledFlag && !mb.m_Enabled && !mb.m_Destroyed && go.activeInHierarchy) EnableBehaviour(mb);
			}
			foreach (Transform t in go.m_Transform.m_Children.ToArray())
				if (t.gameObject.m_ActiveSelf) Activate(t.gameObject);
		}

		/// <summary>The object became inactive: OnDisable down the tree; its coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_Destroyed) DisableBehaviour(mb, true);
			}
			foreach (Transform t in go.m_Transform.m_Children.ToArray()) Deactivate(t.gameObject);
		}

		/// <summary>The first component of that type on go or below it, depth first.</summary>
		internal static Component FindFirst(GameObject go, Type type, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) return null;
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			foreach (Transform t in go.m_Transform.m_Children)
			{
				Component found = FindFirst(t.gameObject, type, includeInactive);
				if (found != null) return found;
			}
			return null;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.IsLive || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_Components.ToArray())
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj)
		{
			if (Object.Alive(obj) && !s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
		}

		static void ProcessDestroys()
		{
			Object[] due = s_PendingDestroy.ToArray();
			s_PendingDestroy.Clear();
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy && go.IsLive) Deactivate(go);
				DestroyTree(go);
				Transform parent = go.m_Transform.m_Parent;
				if (parent != null) parent.m_Children.Remove(go.m_Transform);
			}
			else if (comp != null && !(comp is Transform))
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					DisableBehaviour(mb, true);
					if (mb.m_Awoken) Call(mb, Messages(mb).OnDestroy, null);
					s_Behaviours.Remove(mb);
				}
				comp.m_GameObject.m_Components.Remove(comp);
				comp.m_Destroyed = true;
			}
			else if (comp == null) obj.m_Destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				StopCoroutines(mb, null, null, null);
				if (mb.m_Awoken) Call(mb, Messages(mb).OnDestroy, null);
			}
			foreach (Transform t in go.m_Transform.m_Children.ToArray()) DestroyTree(t.gameObject);
			foreach (Component c in go.m_Components)
			{
				c.m_Destroyed = true;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) s_Behaviours.Remove(mb);
			}
			go.m_Destroyed = true;
			s_Objects.Remove(go);
		}

		// ---- scenes ----

		internal sealed class SceneLoad : AsyncOperation
		{
			public string name;
			public bool additive;
			internal void Tick()
			{
				if (isDone) return;
				m_Progress = Math.Min(0.9f, m_Progress + 0.3f);
				if (m_Progress >= 0.9f && allowSceneActivation)
				{
					BuildScene(name, additive);
					m_Progress = 1f;
					m_Done = true;
				}
			}
		}

		internal static AsyncOperation QueueSceneLoad(string name, bool additive)
		{
			SceneLoad op = new SceneLoad { name = name, additive = additive };
			s_SceneLoads.Add(op);
			return op;
		}

		internal static bool HasScene(string name) { return s_Scenes.ContainsKey(name); }

		static void BuildScene(string name, bool additive)
		{
			Action build;
			if (!s_Scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject go in s_Objects.ToArray())
					if (go.m_Transform.m_Parent == null && go.IsLive && !go.m_DontDestroy) DestroyNow(go);
				s_LoadedScenes.Clear();
			}
			if (!s_LoadedScenes.Contains(name)) s_LoadedScenes.Add(name);
			int first = s_Objects.Count;
			s_Suspend++;
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
			List<GameObject> roots = new List<GameObject>();
			for (int i = first; i < s_Objects.Count; i++)
				if (s_Objects[i].m_Transform.m_Parent == null && s_Objects[i].IsLive) roots.Add(s_Objects[i]);
			foreach (GameObject r in roots) FillTree(r, new List<GameObject>());
			s_Suspend--;
			foreach (GameObject r in roots) Activate(r);
		}
	}
}
