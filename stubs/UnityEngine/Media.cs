// Stand-in for UnityEngine (engine core): rendering, audio and animation types as plain value holders (nothing is drawn or played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGBHalf = 2 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; }
		public Vector2 texelSize { get { return new Vector2(width == 0 ? 0f : 1f / width, height == 0 ? 0f : 1f / height); } }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		static Texture2D s_White;
		public static Texture2D whiteTexture { get { if (s_White == null) s_White = new Texture2D(4, 4) { name = "whiteTexture" }; return s_White; } }
		/// <summary>
		/// Unity decodes PNG or JPG bytes into the texture and resizes it; this stub decodes
		/// nothing, keeps the size and only reports whether the array is non-empty.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class RenderTexture : Texture
	{
		RenderTexture() { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
		public static RenderTexture active { get; set; }
		public bool autoGenerateMips { get; set; }
		public bool Create() { return true; }
		public void DiscardContents() { }
		public void Release() { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 100f, 100f);
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; set; } = new Vector2(50f, 50f);
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f)); } }
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] vertices { get; set; } = new Vector2[0];
		public ushort[] triangles { get; set; } = new ushort[0];
	}

	public class Shader : Object
	{
		public bool isSupported { get { return true; } }
		/// <summary>
		/// Unity returns null when no shader has that name; this stub always returns a new Shader,
		/// so a missing shader is never detected.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		internal static readonly Dictionary<int, string> PropertyNames = new Dictionary<int, string>();
		public static int PropertyToID(string name) { int id = Animator.StringToHash(name); PropertyNames[id] = name; return id; }
		public static void SetGlobalVectorArray(string name, Vector4[] values) { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			foreach (KeyValuePair<string, object> p in source.m_Values) m_Values[p.Key] = p.Value;
		}
		public Shader shader { get; set; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public float GetFloat(string name) { object v; return m_Values.TryGetValue(name, out v) ? (float)v : 0f; }
		public void SetTexture(string name, Texture value) { m_Values[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.PropertyNames[nameID], value); }
		public Texture GetTexture(string name) { object v; return m_Values.TryGetValue(name, out v) ? v as Texture : null; }
		public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Object o in Engine.FindAll(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (!c.enabled) continue;
					// Unity's Camera.main gives only a camera tagged MainCamera, else null; this
					// stub falls back to the first enabled camera of any tag.
					if (c.CompareTag("MainCamera")) return c;
					if (first == null) first = c;
				}
				return first;
			}
		}
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> l = new List<Camera>();
				foreach (Object o in Engine.FindAll(typeof(Camera))) if (((Camera)o).enabled) l.Add((Camera)o);
				return l.ToArray();
			}
		}
		public void Render() { }
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			// Unlike Unity, which uses the camera's projection and rotation, this assumes an
			// unrotated orthographic camera and returns the local z offset as the depth.
			float h = orthographicSize * 2f, w = h * Screen.width / Screen.height;
			Vector3 local = position - transform.position;
			return new Vector3(local.x / w + 0.5f, local.y / h + 0.5f, local.z);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public Camera worldCamera { get; set; }
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		Color m_Color = Color.white;
		public Color GetColor() { return m_Color; }
		public void SetAlpha(float alpha) { m_Color.a = alpha; }
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>A curve through its keys, evaluated linearly between them.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
				}
			return keys[keys.Length - 1].value;
		}
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return true; } }
		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		// The controller's states and their behaviours (the animation asset's part, declared by the scene): a trigger
		// plays the state of its name, which enters and ends at once.
		internal List<string> m_StateNames = new List<string>();
		internal List<StateMachineBehaviour> m_StateBehaviours = new List<StateMachineBehaviour>();
		public void SetTrigger(string name)
		{
			for (int i = 0; i < m_StateNames.Count; i++)
				if (m_StateNames[i] == name)
				{
					m_StateBehaviours[i].OnStateEnter(this, new AnimatorStateInfo(), 0);
					m_StateBehaviours[i].OnStateExit(this, new AnimatorStateInfo(), 0);
				}
		}
		public void Play(int stateNameHash, int layer, float normalizedTime) { }
		public void Stop() { }
	}

	public sealed class AudioClip : Object
	{
		/// <summary>
		/// Always 0 here; Unity gives the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_audioClip;
		public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, whereas Unity's goes false when a non-looping clip
		/// ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}
}
