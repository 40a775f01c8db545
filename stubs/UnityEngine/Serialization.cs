// Stand-in for UnityEngine (engine core): Instantiate's copy and the serialized-field filling that a scene or prefab would give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Engine
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly s_StubAssembly = typeof(Engine).Assembly;

		sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
		}

		/// <summary>A field that Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
		static bool IsSerialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
				&& !typeof(Delegate).IsAssignableFrom(f.FieldType) && !OfTypeParameter(f);
		}

		/// <summary>A field declared with a type parameter of a generic class (Unity does not serialize those).</summary>
		static bool OfTypeParameter(FieldInfo f)
		{
			Type d = f.DeclaringType;
			if (!d.IsGenericType || d.IsGenericTypeDefinition) return f.FieldType.ContainsGenericParameters;
			FieldInfo g = d.GetGenericTypeDefinition().GetField(f.Name, Fields);
			return g != null && g.FieldType.ContainsGenericParameters;
		}

		static IEnumerable<FieldInfo> FieldsOf(Type t)
		{
			for (Type k = t; !IsEngineBase(k); k = k.BaseType)
				foreach (FieldInfo f in k.GetFields(Fields)) yield return f;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).m_GameObject : null;
			Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
			if (srcGo == null)
			{
				Object copy = (Object)CreateObject(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			s_Suspend++;
			GameObject root;
			try
			{
				root = CloneTree(srcGo, map);
				foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
					if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map);
				root.name = srcGo.name + "(Clone)";
				if (parent != null) root.m_Transform.SetParent(parent, worldPositionStays);
			}
			finally { s_Suspend--; }
			Activate(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject dst = new GameObject(src.name);
			dst.m_Asset = false;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			map[src] = dst;
			Transform st = src.m_Transform, dt = dst.m_Transform;
			map[st] = dt;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			if (st is RectTransform && dt is RectTransform) ((RectTransform)dt).CopyFrom((RectTransform)st);
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = (Component)CreateObject(c.GetType());
				Attach(dst, nc);
				if (c is Behaviour) ((Behaviour)nc).m_EnabledFlag = ((Behaviour)c).m_EnabledFlag;
				map[c] = nc;
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.m_Transform.m_Parent = dt;
				dt.m_Children.Add(cc.m_Transform);
			}
			return dst;
		}

		static object CreateObject(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		/// <summary>Copies field values as Unity's Instantiate does: the serialized fields of the game's types, all the state
		/// of the stand-in's own types; references into the copied tree are remapped to the copies.</summary>
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type k = src.GetType(); !IsEngineBase(k); k = k.BaseType)
			{
				bool stub = k.Assembly == s_StubAssembly;
				foreach (FieldInfo f in k.GetFields(Fields))
				{
					if (f.IsInitOnly && !stub) continue;
					if (!stub && !IsSerialized(f)) continue;
					Type ft = f.FieldType;
					if (typeof(Delegate).IsAssignableFrom(ft)) continue;
					// A game class without [Serializable] is not serialized: the copy keeps its own field initializer's object.
					if (!stub && ft.IsClass && !ft.IsArray && ft.Assembly != s_StubAssembly && ft.Assembly != typeof(object).Assembly
						&& !typeof(Object).IsAssignableFrom(ft) && !ft.IsDefined(typeof(SerializableAttribute), false)) continue;
					if (ft.IsGenericType && ft.Namespace == "System.Collections.Generic" && ft.GetGenericTypeDefinition() != typeof(List<>)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (v is Object)
			{
				object r;
				return map.TryGetValue(v, out r) ? r : v;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsValueType) return v;
			object done;
			if (map.TryGetValue(v, out done)) return done;
			Array arr = v as Array;
			if (arr != null)
			{
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				map[v] = na;
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object e in (IList)v)
					if (!(e is Delegate)) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (t.Assembly == s_StubAssembly || (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly))
			{
				object n = CreateObject(t);
				map[v] = n;
				CopyFields(v, n, map);
				return n;
			}
			return v;
		}

		// ---- serialized-field filling ----

		/// <summary>Gives each null serialized field of the tree's components what a scene would: a child object for a
		/// component/GameObject field (or an object of that type already on the path above), a blank asset, an array of the
		/// children named field[0], field[1], ... (else empty).</summary>
		internal static void FillTree(GameObject go, List<GameObject> path)
		{
			if (path.Count > 12) return;
			path.Add(go);
			Transform[] existing = go.m_Transform.m_Children.ToArray();
			foreach (Component c in go.m_Components.ToArray())
				if (!(c is Transform)) FillObject(c, go, path, 0);
			foreach (Transform t in existing) FillTree(t.gameObject, path);
			path.RemoveAt(path.Count - 1);
		}

		static void FillObject(object target, GameObject go, List<GameObject> path, int depth)
		{
			foreach (FieldInfo f in FieldsOf(target.GetType()))
			{
				// A [HideInInspector] field is set by the code at run time, never by a scene.
				if (!IsSerialized(f) || f.IsDefined(typeof(HideInInspector), true)) continue;
				Type ft = f.FieldType;
				object v = f.GetValue(target);
				if (v != null)
				{
					// A plain serializable object that the scene declaration gave: its own null fields are filled too.
					if (IsPlainSerializable(ft) && depth < 4) FillObject(v, go, path, depth + 1);
					continue;
				}
				// Unity leaves an unassigned object reference null; this stub fills it from a
				// child named after the field, a component above on the path, or a new child.
				GameObject named = NamedChild(go, f.Name);
				if (ft == typeof(GameObject))
				{
					if (named != null) { f.SetValue(target, named); continue; }
					GameObject child = NewChild(go, f.Name);
					f.SetValue(target, child);
					FillTree(child, path);
				}
				else if (typeof(Component).IsAssignableFrom(ft))
				{
					bool general = ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || ft.IsGenericTypeDefinition;
					if (named != null && (!general || named.GetComponent(ft) != null))
					{
						// A child that the declaration gave under the field's name is the field's object (also of an abstract type).
						f.SetValue(target, typeof(Transform).IsAssignableFrom(ft) ? named.m_Transform : (named.GetComponent(ft) ?? named.AddComponent(ft)));
						continue;
					}
					if (general) continue;
					Component found = null;
					if (!typeof(Transform).IsAssignableFrom(ft))
						for (int i = path.Count - 1; i >= 0 && found == null; i--) found = path[i].GetComponent(ft);
					if (found == null)
					{
						GameObject child = NewChild(go, f.Name);
						found = typeof(Transform).IsAssignableFrom(ft) ? child.m_Transform : child.AddComponent(ft);
						f.SetValue(target, found);
						FillTree(child, path);
					}
					else f.SetValue(target, found);
				}
				else if (typeof(Object).IsAssignableFrom(ft))
				{
					// A null asset field stays null in Unity; here it gets a new blank object
					// named after the field.
					if (ft.IsAbstract || ft == typeof(Object) || depth > 3) continue;
					Object asset = (Object)CreateObject(ft);
					asset.name = f.Name;
					f.SetValue(target, asset);
					if (asset is ScriptableObject) FillObject(asset, go, path, depth + 1);
				}
				else if (ft == typeof(string)) f.SetValue(target, "");
				else if (ft.IsArray) f.SetValue(target, NamedChildren(go, f.Name, ft.GetElementType()));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
				else if (IsPlainSerializable(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && depth < 4)
				{
					object n = CreateObject(ft);
					f.SetValue(target, n);
					FillObject(n, go, path, depth + 1);
				}
			}
		}

		static bool IsPlainSerializable(Type ft)
		{
			return ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsGenericTypeDefinition && ft.Assembly != typeof(object).Assembly
				&& !typeof(Object).IsAssignableFrom(ft);
		}

		static GameObject NamedChild(GameObject parent, string name)
		{
			foreach (Transform t in parent.m_Transform.m_Children)
				if (t.gameObject.name == name) return t.gameObject;
			return null;
		}

		static Array NamedChildren(GameObject parent, string name, Type type)
		{
			List<GameObject> found = new List<GameObject>();
			for (GameObject c; (c = NamedChild(parent, name + "[" + found.Count + "]")) != null; ) found.Add(c);
			Array a = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) a.SetValue(type == typeof(GameObject) ? (object)found[i] : found[i].GetComponent(type), i);
			return a;
		}

		static GameObject NewChild(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.m_Asset = parent.m_Asset;
			child.m_Transform.m_Parent = parent.m_Transform;
			parent.m_Transform.m_Children.Add(child.m_Transform);
			return child;
		}
	}
}
