// Stand-in for UnityEngine.SceneManagement, UnityEngine.Serialization and UnityEngine.Rendering (the parts the game uses).
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; internal set; }
		public bool isLoaded { get { return name != null && Engine.s_LoadedScenes.Contains(name); } }
	}

	/// <summary>Loads scenes registered with Engine.RegisterScene; loads complete in the frame loop.</summary>
	public static class SceneManager
	{
		/// <summary>
		/// Unity searches only loaded scenes and gives an invalid Scene otherwise; this stub also
		/// names a registered scene that is not loaded.
		/// </summary>
		public static Scene GetSceneByName(string name) { return new Scene { name = Engine.s_LoadedScenes.Contains(name) || Engine.HasScene(name) ? name : null }; }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = Engine.QueueSceneLoad(sceneName, mode == LoadSceneMode.Additive);
			((Engine.SceneLoad)op).m_Progress = 0.9f;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.QueueSceneLoad(sceneName, mode == LoadSceneMode.Additive); }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
		public string oldName { get; private set; }
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21, Null = 4 }
}
