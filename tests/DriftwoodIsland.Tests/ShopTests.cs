/*
 * Drives a booted game process with scripted commands (click, wait, tree, call) and checks shop
 * results by reading game objects through reflection into the game's own assembly. Each test boots
 * from its own temporary data folder, skips the tutorial, acts through the UI, then asserts on
 * resource amounts, seal state and which views are active. Money purchases go through billing and
 * are declined until Approve is called for that SKU, so each money test first sees a failure and
 * then the grant.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// The shop, billing and value packs through the player's commands on the game that the start builds. The
// store stand-in declines every purchase; only StandInStore.ApprovePurchase, called here, approves one.
public class ShopTests : IDisposable
{
	const string Shop = "Game/shopView/";
	const string Gems = "Game/resourcesView/containerTransform/GemResourceView001";
	const string Hank = Shop + "personCategory/peopleContainer/person_shop_item_hank_";

	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own data folder; the gift
	/// test depends on its two boots sharing this one.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-shop-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		// Removes the folder and everything the game saved into it.
		Directory.Delete(data, true);
	}

	/// <summary>The game's object of that id (Collection.GetObject).</summary>
	static dynamic Get(GameProcess p, string id)
	{
		// Resolves the type through the process's own assembly loading and throws if it is absent;
		// the lookup asks for the non-generic GetObject overload taking one string.
		Type collection = p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType("DriftwoodIsland.Data.Collection", true);
		return collection.GetMethod("GetObject", 0, new[] { typeof(string) }).Invoke(null, new object[] { id });
	}

	static float Amount(GameProcess p, string id)
	{
		return (float)Get(p, id).Amount.Current;
	}

	static bool Sealed(GameProcess p, string id)
	{
		return (bool)p.Get("DriftwoodIsland", "DriftwoodIsland.Logic.LockExtension", "IsSealed", (object)Get(p, id));
	}

	static bool Active(GameProcess p, string path)
	{
		// A missing object counts as inactive instead of failing on null.
		return p.Find(path) != null && (bool)p.Find(path).activeInHierarchy;
	}

	/// <summary>Boots and ends the tutorial (its skip button), which keeps the shop shut while it runs.</summary>
	GameProcess Boot()
	{
		GameProcess p = GameProcess.Boot(data);
		p.Run("click Game/tutorialView/skipButton");
		return p;
	}

	static object Approve(GameProcess p, string sku)
	{
		// Calls ApprovePurchase in the Stubs assembly for this SKU; the tests call it right after
		// a declined purchase and then only wait.
		return p.Get("Stubs", "UnityEngine.Purchasing.StandInStore", "ApprovePurchase", sku);
	}

	[Fact]
	public void EachButtonOpensTheShopOnItsTab()
	{
		using (GameProcess p = Boot())
		{
			Assert.False(Active(p, "Game/shopView"));
			p.Run("click ShopButton/button", "wait 1");
			Assert.True(Active(p, Shop + "gemCategory/content/gem_shop_item_2_gems.second"));
			Assert.False(Active(p, Shop + "personCategory"));
			p.Run("click PeopleButton/button", "wait 1");
			Assert.True(Active(p, Hank));
			Assert.False(Active(p, Shop + "gemCategory"));
			p.Run("click Game/resourcesView/shopButton", "wait 1");
			Assert.True(Active(p, Shop + "resourceCategory/content/resource_shop_item_wood_"));
			Assert.False(Active(p, Shop + "personCategory"));
			// A tab's own toggle switches the page too.
			p.Run("click " + Shop + "toggleGroup/gemCategoryTab/toggle");
			Assert.True(Active(p, Shop + "gemCategory"));
			Assert.False(Active(p, Shop + "resourceCategory"));
		}
	}

	[Fact]
	public void BuyingResourcesSpendsGemsOrShowsWhatIsMissing()
	{
		using (GameProcess p = Boot())
		{
			string buy = "click " + Shop + "resourceCategory/content/resource_shop_item_wood_/buyButton";
			// Wood pack: 6 gems buy 48 wood, so the starting 50 gems become 44 and 30 wood become
			// 78, which the wood view's text must show too.
			p.Run("click Game/resourcesView/shopButton", "wait 1", buy, "wait 1");
			Assert.Equal(50 - 6, Amount(p, "resource_gem"));
			Assert.Equal(30 + 48, Amount(p, "resource_wood"));
			Assert.Contains("\"78\"", p.Run("tree Game/resourcesView/containerTransform/ResourceView002"));

			// Short of gems: nothing is paid or gained, the missing view offers the gems.
			Get(p, "resource_gem").Amount.RawCurrent = 2f;
			p.Run("wait 1", buy, "wait 1");
			Assert.Equal(2, Amount(p, "resource_gem"));
			Assert.Equal(78, Amount(p, "resource_wood"));
			Assert.True(Active(p, "MissingView"));
		}
	}

	[Fact]
	public void GemsBoughtWithMoneyAreGrantedOnlyWhenTheStoreApproves()
	{
		using (GameProcess p = Boot())
		{
			p.Run("click ShopButton/button", "wait 1");
			// The view takes a buy click only a second (real time) after the last one.
			Thread.Sleep(1100);
			string output = p.Run("click " + Shop + "gemCategory/content/gem_shop_item_2_gems.second/buyButton", "wait 1");
			Assert.Contains("BillingManager.Purchase(gems.second)", output);
			Assert.Contains("finish purchase FAIL PaymentDeclined", output);
			Assert.Equal(50, Amount(p, "resource_gem"));

			// Nothing is clicked again after approval; six seconds of waiting are enough for 250
			// gems to arrive, 50 + 250 = 300 in the gem view.
			Approve(p, "gems.second");
			p.Run("wait 6");
			Assert.Equal(50 + 250, Amount(p, "resource_gem"));
			Assert.Contains("\"300\"", p.Run("tree " + Gems));
		}
	}

	[Fact]
	public void BuyingASurvivorUnlocksItOrShowsWhatIsMissing()
	{
		using (GameProcess p = Boot())
		{
			string buy = "click " + Hank + "/buyButton";
			// Hank costs 200 gems, so with 50 the buy fails, he stays sealed and the missing view
			// lists the 150 still needed.
			p.Run("click PeopleButton/button", "wait 1", buy, "wait 1");
			Assert.True(Sealed(p, "person_hank"));
			Assert.Equal(50, Amount(p, "resource_gem"));
			Assert.Contains("\"150\"", p.Run("tree MissingView/itemsContainter"));

			Get(p, "resource_gem").Amount.RawCurrent = 500f;
			p.Run("wait 1", buy, "wait 1");
			Assert.False(Sealed(p, "person_hank"));
			Assert.Equal(500 - 200, Amount(p, "resource_gem"));
			// Once unlocked, Hank's item is no longer shown in the shop.
			Assert.False(Active(p, Hank));
		}
	}

	[Fact]
	public void ValuePacksShowWithTheNewBuyerPackAndAreGrantedWhenTheStoreApproves()
	{
		using (GameProcess p = Boot())
		{
			p.Run("wait 2");
			// Before the new buyer pack, no value pack item is listed.
			Assert.Equal(0, p.Find(Shop + "personCategory/valuePackContainer").transform.childCount);
			Assert.False(Active(p, "ValuePackManager/view"));

			// The discount window of the first pack starts now and the pack's view opens by itself.
			p.Run("call Sandbox Sandbox.UseNewBuyerPack", "wait 2");
			Assert.True(Active(p, "ValuePackManager/view"));
			// The pack button's countdown reads just under 48 hours, so the window has only just
			// begun.
			Assert.Contains("\"47h59m\"", p.Run("tree ValuePackManager/button"));
			Assert.Equal(8, p.Find(Shop + "personCategory/valuePackContainer").transform.childCount);

			string output = p.Run("click ValuePackManager/view/buyButton", "wait 1");
			Assert.Contains("BillingManager.Purchase(valuepack.first.discount)", output);
			Assert.Contains("finish purchase FAIL PaymentDeclined", output);
			Assert.True(Sealed(p, "person_hank"));

			Approve(p, "valuepack.first.discount");
			p.Run("wait 2");
			// The first discounted pack grants 100 gems and unlocks Hank.
			Assert.Equal(50 + 100, Amount(p, "resource_gem"));
			Assert.False(Sealed(p, "person_hank"));
			// The pack is saved as bought and leaves the shop; the timers restart with the next pack.
			dynamic gameData = p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData");
			Assert.Equal(1, (int)gameData.Settings.Ints["valuepack_firstIsBought"]);
			// Eight listed packs drop to seven once the first is bought.
			Assert.Equal(7, p.Find(Shop + "personCategory/valuePackContainer").transform.childCount);
		}
	}

	[Fact]
	public void AGiftGrantedByTheServerIsGivenOnce()
	{
		// The server inventory file is written before boot, so the first boot finds one gems gift.
		Directory.CreateDirectory(Path.Combine(data, "playfab"));
		File.WriteAllText(Path.Combine(data, "playfab", "inventory.json"), "[\"gift_gems\"]");
		using (GameProcess p = Boot())
		{
			p.Run("wait 2");
			Assert.Equal(50 + 25, Amount(p, "resource_gem"));
			Assert.True(p.Find("ToastView").transform.childCount > 0);
		}
		using (GameProcess p = Boot())
		{
			p.Run("wait 2");
			// Same data folder: the saved 75 gems remain and the gift is not added a second time.
			Assert.Equal(75, Amount(p, "resource_gem"));
		}
	}

	[Fact]
	public void AMarketingMessageGrantsItsResourcesAndToasts()
	{
		using (GameProcess p = Boot())
		{
			// Entries are split by semicolons as id/amount; the gem entry adds 30, while the wood
			// entry of -5 and the entry with no amount leave amounts as they were, and toast/done
			// shows its text.
			p.Run("call SocialManager KongregateConnection.HandleSwrveAction resource_gem/30;resource_wood/-5;bad;toast/done", "wait 1");
			Assert.Equal(50 + 30, Amount(p, "resource_gem"));
			Assert.Equal(30, Amount(p, "resource_wood"));
			Assert.Contains("Received 30", p.Run("tree ToastView"));
			Assert.Contains("done\"", p.Run("tree ToastView"));
		}
	}
}
