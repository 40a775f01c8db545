using System;
using System.IO;
using Xunit;

// The tutorial of a new game (its parts gate the input), its end, and the storage permission that the end asks for.
public class TutorialTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-tutorial-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(data))
			Directory.Delete(data, true);
	}

	static dynamic Tutorial(GameProcess p)
	{
		return ((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).Tutorial;
	}

	static string Count(GameProcess p)
	{
		string tree = p.Run("tree Game/peopleView/groupControls/peopleCountText");
		return tree.Substring(tree.IndexOf('"')).Trim().Trim('"');
	}

	[Fact]
	public void TutorialStepsUntilTheRidgeIsDiscovered()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// The ridge is already selected, so the first part is done and the explore part waits.
			Assert.NotNull(p.Find("Game/tutorialView/ExploreTutorialPart(Clone)"));
			Assert.Equal(1, (int)Tutorial(p).Index);
			// It lets survivors go only to the ridge: a drag to forage is refused.
			p.Run("drag Game/peopleView/containerTransform/PersonView002 -300 0", "wait 1");
			Assert.Equal("1/3", Count(p));
			p.Run("drag Game/peopleView/containerTransform/PersonView002 0 300", "wait 1",
				"drag Game/peopleView/containerTransform/PersonView003 0 300", "wait 1",
				"drag Game/peopleView/containerTransform/PersonView001 0 300", "wait 1");
			Assert.NotNull(p.Find("Game/tutorialView/SelectForageTutorialPart(Clone)"));
			Assert.False((bool)p.Find("PermissionsView").activeSelf);
			// The discovered ridge ends the tutorial, which asks for the storage permission.
			p.Run("set TimeSkip/slider 1", "call TimeSkip TimeSkip.SkipMinute", "wait 3");
			Assert.False((bool)Tutorial(p).Enabled);
			Assert.False((bool)p.Find("Game/tutorialView/skipButton").activeSelf);
			Assert.True((bool)p.Find("PermissionsView").activeSelf);
		}
	}

	[Fact]
	public void PopupClickEndsTheTutorial()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			Tutorial(p).Index = 9;
			p.Run("wait 1");
			p.Run("call Game/tutorialView/TutorialPopup(Clone) TutorialPopup.OnClick", "wait 1");
			Assert.Null(p.Find("Game/tutorialView/TutorialPopup(Clone)"));
			Assert.False((bool)Tutorial(p).Enabled);
			Assert.True((bool)p.Find("PermissionsView").activeSelf);
		}
	}

	[Fact]
	public void SkipEndsTheTutorialAndThePermissionIsAskedAtMostTwice()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("click Game/tutorialView/skipButton", "wait 1");
			Assert.False((bool)Tutorial(p).Enabled);
			Assert.True((bool)p.Find("PermissionsView").activeSelf);
			Assert.Contains("Permission request", p.Run("call PermissionsView PermissionsView.OnOkClick", "wait 1"));
			Assert.False((bool)p.Find("PermissionsView").activeSelf);
			Assert.True((bool)p.Get("Stubs", "UniAndroidPermission", "IsPermitted", 0));
		}
		// Not yet granted on this device (a new start of the stand-in): asked a second time, never a third.
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("call PermissionsView PermissionsView.Show", "wait 1");
			Assert.True((bool)p.Find("PermissionsView").activeSelf);
			p.Run("call PermissionsView PermissionsView.Hide", "wait 1", "call PermissionsView PermissionsView.Show", "wait 1");
			Assert.False((bool)p.Find("PermissionsView").activeSelf);
		}
	}
}
