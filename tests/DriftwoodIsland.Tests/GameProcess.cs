using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

// Tests change the console's output and each game runs in its own load context: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One start of the game on a device: the game, the stand-ins, the player and the libraries they use in a fresh
/// load context (the game keeps process-wide state in statics), started through the player's scene declarations and
/// driven by the player's typed commands.
/// </summary>
public sealed class GameProcess : AssemblyLoadContext, IDisposable
{
	public GameProcess() : base(true) { }

	protected override Assembly Load(AssemblyName name)
	{
		// protobuf-net resolves the game's types by name, so it is loaded here too.
		string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
		bool ours = File.Exists(path) && !name.Name.StartsWith("xunit") && !name.Name.StartsWith("Microsoft.") && name.Name != "DriftwoodIsland.Tests";
		return ours ? LoadFromAssemblyPath(path) : null;
	}

	/// <summary>Starts the scenes in the data folder and runs frames until Game.IsReady (at most a minute of game time).</summary>
	public static GameProcess Boot(string data)
	{
		GameProcess p = new GameProcess();
		p.Get("Player", "Scenes", "Start", data);
		for (int i = 0; i < 60 && !p.IsReady; i++)
			p.Get("Stubs", "UnityEngine.Engine", "Run", 1f);
		Assert.True(p.IsReady);
		return p;
	}

	public bool IsReady { get { return (bool)Get("DriftwoodIsland", "DriftwoodIsland.Game", "IsReady"); } }

	/// <summary>A static property's value, or a static method's result. Types named in the game's own files (the
	/// BinaryFormatter saves) resolve in this load context, as in the one context of the player.</summary>
	public object Get(string assembly, string type, string member, params object[] args)
	{
		using (EnterContextualReflection())
		{
			Type t = LoadFromAssemblyName(new AssemblyName(assembly)).GetType(type, true);
			PropertyInfo p = t.GetProperty(member, BindingFlags.Public | BindingFlags.Static);
			if (p != null)
				return p.GetValue(null);
			FieldInfo f = t.GetField(member, BindingFlags.Public | BindingFlags.Static);
			return f != null ? f.GetValue(null) : t.GetMethod(member, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
		}
	}

	/// <summary>Runs the player's typed command lines and returns what they printed (their answers and the log).</summary>
	public string Run(params string[] lines)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			foreach (string line in lines)
				Get("Player", "Program", "Execute", line);
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	/// <summary>The object at path, as the engine finds it.</summary>
	public dynamic Find(string path)
	{
		return Get("Stubs", "UnityEngine.Engine", "Find", path);
	}

	/// <summary>Quits the game (which saves) and unloads it.</summary>
	public void Dispose()
	{
		Get("Stubs", "UnityEngine.Engine", "Quit");
		Unload();
	}
}
