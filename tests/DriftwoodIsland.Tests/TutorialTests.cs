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

	static dynamic People(GameProcess p)
	{
		return (dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Game", "PeopleView");
	}

	/// <summary>Drags the top survivor card by the offset (up explores, left forages, down builds).</summary>
	static void Throw(GameProcess p, int dx, int dy)
	{
		p.Run("drag Game/peopleView/containerTransform/" + People(p).CurrentView.gameObject.name + " " + dx + " " + dy, "wait 1");
	}

	static void CycleTo(GameProcess p, string id)
	{
		while (People(p).CurrentModel.Id != id)
			p.Run("click Game/peopleView/groupControls/right");
	}

	static void Minutes(GameProcess p, int minutes)
	{
		for (int i = 0; i < minutes; i++)
			p.Run("call TimeSkip TimeSkip.SkipMinute");
		p.Run("wait 3");
	}

	const string Choice = "LogbookView/scrollRect/m_Content/LogbookViewItemChoice00";
	const string End = "/buttonHolder/LogbookChoiceButton004";

	[Fact]
	public void TutorialStepsThroughItsPartsInOrder()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			dynamic ridge = ((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).Objects["explore_ridge"];
			p.Run("set TimeSkip/slider 1");
			// The ridge is selected at the start, so the explore part waits; it lets survivors go only to the ridge.
			Assert.Equal(1, (int)Tutorial(p).Index);
			Throw(p, -300, 0);
			Assert.Equal(3, (int)People(p).Total);
			for (int i = 0; i < 3; i++)
				Throw(p, 0, 300);
			p.Run("wait 1");
			// The food forage is already selected: the forage part waits for the three to come back from the ridge.
			Assert.NotNull(p.Find("Game/tutorialView/ForageTutorialPart(Clone)"));
			Minutes(p, 2);
			// Half of the ridge is discovered, which starts its story and the hunt's; both are read to their ends.
			Assert.Equal(15f, (float)ridge.Discover.Amount.Current);
			p.Run("wait 3", "click " + Choice + "1" + End, "wait 5", "click " + Choice + "2" + End, "wait 5");
			for (int i = 0; i < 3; i++)
				Throw(p, -300, 0);
			Minutes(p, 1);
			Assert.NotNull(p.Find("Game/tutorialView/BuildTutorialPart(Clone)"));
			p.Run("click Game/buildView/buildingsCategory/content/BuildView001");
			for (int i = 0; i < 3; i++)
				Throw(p, 0, -300);
			Minutes(p, 1);
			// Spreading the workforce: Robert, the stronger forager, may go only to the wood, the others to the ridge.
			Assert.NotNull(p.Find("Game/tutorialView/SpreadWorkforceTutorialPart(Clone)"));
			CycleTo(p, "person_robert");
			Throw(p, 0, 300);
			Assert.Equal(3, (int)People(p).Total);
			Throw(p, -300, 0);
			Throw(p, 0, 300);
			Throw(p, 0, 300);
			Minutes(p, 1);
			// The wood is in; the rush part waits while the ridge's run goes on, which leaves it short of discovered.
			Assert.NotNull(p.Find("Game/tutorialView/RushTutorialPart(Clone)"));
			Minutes(p, 1);
			Assert.Equal(25f, (float)ridge.Discover.Amount.Current);
			Assert.NotNull(p.Find("Game/tutorialView/OpenRehabTutorialPart(Clone)"));
			p.Run("click PeopleButton/button", "wait 1", "click Game/shopView/closeButton", "wait 1");
			Assert.NotNull(p.Find("Game/tutorialView/KillPersonPart(Clone)"));
			CycleTo(p, "person_willy");
			p.Run("call Game/peopleView PeopleView.Kill", "wait 1");
			Assert.False((bool)p.Find("PermissionsView").activeSelf);
			p.Run("click Game/tutorialView/TutorialPopup(Clone)/button", "wait 1");
			Assert.False((bool)Tutorial(p).Enabled);
			Assert.False((bool)p.Find("Game/tutorialView/skipButton").activeSelf);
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
			Assert.Contains("Permission request", p.Run("click PermissionsView/okButton", "wait 1"));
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
