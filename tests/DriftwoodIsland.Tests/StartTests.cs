using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

// The program start through the player's scene declarations: Loader, intro, game scene, DataLoader, Game.Begin.
// Each start is a new process on a device, so each boot loads the game, the stand-ins and the player into a
// fresh load context (the game keeps process-wide state in statics).
public class StartTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-start-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Directory.Delete(data, true);
	}

	sealed class Process : AssemblyLoadContext
	{
		public Process() : base(true) { }

		protected override Assembly Load(AssemblyName name)
		{
			// The game, the stand-ins, the player and the libraries they use (protobuf-net resolves the game's types by name).
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			bool ours = File.Exists(path) && !name.Name.StartsWith("xunit") && !name.Name.StartsWith("Microsoft.") && name.Name != "DriftwoodIsland.Tests";
			return ours ? LoadFromAssemblyPath(path) : null;
		}

		public object Get(string assembly, string type, string member, params object[] args)
		{
			Type t = LoadFromAssemblyName(new AssemblyName(assembly)).GetType(type, true);
			PropertyInfo p = t.GetProperty(member, BindingFlags.Public | BindingFlags.Static);
			return p != null ? p.GetValue(null) : t.GetMethod(member, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
		}
	}

	/// <summary>Starts the player's scenes in the data folder, runs frames until Game.IsReady (at most a minute of game
	/// time), checks the screen, quits (which saves) and tells whether it made a new game.</summary>
	bool Boot()
	{
		Process p = new Process();
		p.Get("Player", "Scenes", "Start", data);
		for (int i = 0; i < 60 && !(bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Game", "IsReady"); i++)
			p.Get("Stubs", "UnityEngine.Engine", "Run", 1f);
		Assert.True((bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Game", "IsReady"));
		Assert.True((bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "IsGameDataLoaded"));
		Assert.False(Active(p, "Loader/loadingView"));
		foreach (string view in new[] { "peopleView", "resourcesView", "exploreView", "forageView", "laborView", "buildView" })
			Assert.True(Active(p, "Game/" + view));
		Assert.True(Children(p, "Game/peopleView/containerTransform") > 0);
		Assert.True(Children(p, "Game/resourcesView/containerTransform") > 0);
		bool isNew = (bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "IsNewGame");
		p.Get("Stubs", "UnityEngine.Engine", "Quit");
		p.Unload();
		return isNew;
	}

	static object Find(Process p, string path)
	{
		return p.Get("Stubs", "UnityEngine.Engine", "Find", path);
	}

	static bool Active(Process p, string path)
	{
		object go = Find(p, path);
		return (bool)go.GetType().GetProperty("activeInHierarchy").GetValue(go);
	}

	static int Children(Process p, string path)
	{
		object go = Find(p, path);
		object t = go.GetType().GetProperty("transform").GetValue(go);
		return (int)t.GetType().GetProperty("childCount").GetValue(t);
	}

	[Fact]
	public void NewGameBootsToReady()
	{
		Assert.True(Boot());
		Assert.NotEmpty(Directory.GetFiles(Path.Combine(data, "island", "autosave"), "*.pb"));
	}

	[Fact]
	public void SecondStartLoadsTheSave()
	{
		Assert.True(Boot());
		Assert.False(Boot());
	}
}
