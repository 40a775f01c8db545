using System;
using System.IO;
using Xunit;

// The program start through the player's scene declarations: Loader, intro, game scene, DataLoader, Game.Begin.
public class StartTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-start-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Directory.Delete(data, true);
	}

	/// <summary>Boots, checks the screen, quits (which saves) and tells whether it made a new game.</summary>
	bool Boot()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			Assert.True((bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "IsGameDataLoaded"));
			Assert.False(p.Find("Loader/loadingView").activeInHierarchy);
			foreach (string view in new[] { "peopleView", "resourcesView", "exploreView", "forageView", "laborView", "buildView" })
				Assert.True(p.Find("Game/" + view).activeInHierarchy);
			Assert.True(p.Find("Game/peopleView/containerTransform").transform.childCount > 0);
			Assert.True(p.Find("Game/resourcesView/containerTransform").transform.childCount > 0);
			return (bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "IsNewGame");
		}
	}

	[Fact]
	public void NewGameBootsToReadyAndTheSecondStartLoadsItsSave()
	{
		Assert.True(Boot());
		Assert.NotEmpty(Directory.GetFiles(Path.Combine(data, "island", "autosave"), "*.pb"));
		Assert.False(Boot());
	}
}
