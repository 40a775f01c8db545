/*
 * Applies game effects written as XML commands. Parse walks the markup with a reader. Each element
 * whose name is in the commands list is cut out with ReadOuterXml and passed as its own XML string
 * to a matching handler, which reads its attributes and usually resolves targets through
 * Filter.Parse with Commands.Origin. The Find methods reuse the same walk to collect energy or
 * skill modifiers, or the from/to location pair of an upgrade, without applying anything. Handlers
 * change objects held by Collection, and when the static IsNew flag is set they queue view
 * refreshes on AnimationSequence.
 */
namespace DriftwoodIsland.Logic
{
	using DriftwoodIsland.Data;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using UnityEngine;
	using OblaVan;

	public static class Gain 
	{
		/// <summary>
		/// Shorthand for Collection.Factory, read on every access, which builds the XML readers,
		/// documents and modifier objects used below.
		/// </summary>
		private static Factory Factory { get { return Collection.Factory; } }
		/// <summary>
		/// Shared switch: when false, the handlers that check it queue no view refreshes, and
		/// GainUnlock marks no target as new.
		/// </summary>
		public static bool IsNew = true;

		/// <summary>
		/// Set only by Parse(TriggeredWant) and read by GainStory for the story progress; it still
		/// points at the last want after that call returns.
		/// </summary>
		private static TriggeredWant currentTriggeredWant;
		/// <summary>
		/// Element names treated as commands by Parse and the Find methods. The outer Read loop
		/// steps into any other element, so commands nested inside it can still match.
		/// </summary>
		private static List<string> commands = new List<string>
		{ "unlock", "lock", "story", "itemModifier", "skillModifier"
		, "energyModifier", "healthModifier"
		, "itemAmountModifier", "durationModifier"
		, "upgrade", "world", "login", "rateApp"
		, "likePage", "inviteFriends"
		, "support", "addMemory", "removeMemory"
		, "cap", "liveEvent", "generate", "potions"
		, "pearls"
		};
		/// <summary>
		/// Collects energy modifiers without applying them; an XML string with no energyModifier
		/// element yields an empty list, not null.
		/// </summary>
		public static List<EnergyModifier> FindEnergyModifiers(string xml)
		{
			List<EnergyModifier> modifiers = new List<EnergyModifier>();
			XmlReader reader = Factory.CreateXMLReader(xml);
			while (reader.Read())
			{
				// ReadOuterXml moves the reader past the element it returns, so the reader may
				// already sit on a following command. This inner loop handles that command instead
				// of letting the outer Read skip over it. Commands nested inside a matched element
				// are consumed along with it.
				while (reader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(reader.Name) > -1)
				{
					string c = reader.Name;
					string s = reader.ReadOuterXml();
					// Every command is consumed here, but only energyModifier elements become
					// results, and a null modifier is dropped.
					switch (c)
					{
						
					case "energyModifier":
						EnergyModifier modifier = GetEnergyModifier(s);
						if (modifier != null)
						{
							modifiers.Add(modifier);
						}
						break;
					}
				}
			}
			
			return modifiers;
		}

		/// <summary>
		/// Same walk as FindEnergyModifiers, keeping only skillModifier elements.
		/// </summary>
		public static List<SkillModifier> FindSkillModifiers(string xml)
		{
			List<SkillModifier> modifiers = new List<SkillModifier>();
			
			XmlReader reader = Factory.CreateXMLReader(xml);
			while (reader.Read())
			{
				while (reader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(reader.Name) > -1)
				{
					string c = reader.Name;
					string s = reader.ReadOuterXml();
					switch (c)
					{
						
					case "skillModifier":
						SkillModifier modifier = GetSkillModifier(s);
						if (modifier != null)
						{
							modifiers.Add(modifier);
						}
						break;
					}
				}
			}
			
			return modifiers;
		}

		/// <summary>
		/// Returns the first upgrade whose from and to ids both resolve to Location objects, as a
		/// two-item list with from first. Returns null when no upgrade qualifies.
		/// </summary>
		public static List<Location> FindUpgrade(string xml)
		{
			List<Location> locations = null;
			
			XmlReader reader = Factory.CreateXMLReader(xml);
			while (reader.Read())
			{
				// Nothing here advances the reader, which stays on the element; the break closing
				// this loop body hands control back to the outer Read, so the walk moves on.
				while (reader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(reader.Name) > -1)
				{
					switch (reader.Name)
					{
						
						case "upgrade":
							string fromId = reader.GetAttribute("from");
							string toId = reader.GetAttribute("to");
							
							// These breaks leave only the switch. The loop's closing break then
							// resumes the outer Read, so later upgrade elements are still tried.
							if (string.IsNullOrEmpty(fromId))
							{
								break;
							}
							
							if (string.IsNullOrEmpty(toId))
							{
								break;
							}
							
							Base from = Collection.GetObject(fromId);
							Base to = Collection.GetObject(toId);
							if (from == null)
							{
								break;
							}
							
							if (to == null)
							{
								break;
							}
							
							Location fromLoc = from as Location;
							Location toLoc = to as Location;
							
							
							if (fromLoc != null && toLoc != null)
							{
								locations = new List<Location>();
								locations.Add(fromLoc);
								locations.Add(toLoc);
								return locations;
							}
							
							break;
					}

					
					break;
				}
			}
			return locations;
		}

		// THIS PARSE is used by the trigger 
		public static void Parse(TriggeredWant triggerWant)
		{
			// The want is stored before parsing so GainStory can read checkInfo.progress. The want
			// and trigger state are reset only after every command has run, so the progress is
			// still valid while the handlers run.
			Gain.currentTriggeredWant = triggerWant;
			Parse(currentTriggeredWant.want.Content);
			// Once all commands have run, the want is detached, the check is marked unable to
			// trigger and its progress is set to -1.
			currentTriggeredWant.want = null;
			currentTriggeredWant.checkInfo.canTrigger = false;
			currentTriggeredWant.checkInfo.progress = -1f;
		}

		/// <summary>
		/// Runs each command element's handler in document order. Unknown elements are stepped into
		/// rather than skipped.
		/// </summary>
		public static void Parse(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			while (reader.Read())
			{
				while (reader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(reader.Name) > -1)
				{
					string c = reader.Name;
					string s = reader.ReadOuterXml();
					switch (c)
					{
						case "unlock":
							GainUnlock(s);
							break;
						case "lock":
							GainLock(s);
							break;
						case "story":
							GainStory(s);
							break;
						case "itemModifier":
							GainItemModifier(s);
							break;
						case "skillModifier":
							GainSkillModifier(s);
							break;
						case "energyModifier":
							GainEnergyModifier(s);
							break;
						case "itemAmountModifier":
							GainItemAmountModifier(s);
							break;
						case "durationModifier":
							GainDurationModifier(s);
							break;
						case "upgrade":
							GainUpgrade(s);
							break;
						case "world":
							GainWorld(s);
							break;
						case "login":
							GainLogin(s);
							break;
						case "rateApp":
							GainRateApp(s);
							break;
						case "likePage":
							GainLikePage(s);
							break;
						case "inviteFriends":
							GainInviteFriends(s);
							break;
						case "support":
							GainSupport(s);
							break;
						case "addMemory":
							GainAddMemory(s);
							break;
						case "removeMemory":
							GainRemoveMemory(s);
							break;
						case "cap":
							GainCap(s);
							break;
						case "liveEvent":
							GainLiveEvent(s);
							break;
						case "generate":
							GainGenerate(s);
							break;
						case "potions":
							GainPotions(s);
							break;
						case "pearls":
							GainPearls(s);
							break;
					}
				}
			}
		}
		/// <summary>
		/// Only type="bird" with both skill and rarity does anything. The names map to SkillType
		/// and RarityType ignoring case, and Enum.Parse throws on a name the enum does not define.
		/// </summary>
		private static void GainGenerate(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string type = reader.GetAttribute("type");
			string sType = reader.GetAttribute("skill");
			string rarity = reader.GetAttribute("rarity");
			
			if (string.IsNullOrEmpty(type))
			{
				return;
			}

			if (type == "bird" && !string.IsNullOrEmpty(sType) && !string.IsNullOrEmpty(rarity))
			{
				// Parse in the appropriate way
				SkillType stype = (SkillType)Enum.Parse(typeof(SkillType), sType, true);
				RarityType rtype = (RarityType)Enum.Parse(typeof(RarityType), rarity, true);
				// Get a random one then add it to local game data
				Bird generatedBirddGuy = GardenHelper.GenerateBird(stype,rtype);
				// The new bird is registered in Collection before OnPeopleAdd listeners receive it
				// as a one-item list.
				Collection.AddObject(generatedBirddGuy);
				Work.OnPeopleAdd.Invoke(new List<Person>{generatedBirddGuy});
			}
		}

		/// <summary>
		/// Needs both the id and reward attributes. The reward is granted through LiveEventManager,
		/// which is passed Commands.Origin as well.
		/// </summary>
		private static void GainLiveEvent(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string id = reader.GetAttribute("id");
			string rewardId = reader.GetAttribute("reward");
			
			if (string.IsNullOrEmpty(id))
			{
				return;
			}
			
			if (string.IsNullOrEmpty(rewardId))
			{
				return;
			}
			
			LiveEventManager.instance.Reward(id, rewardId, Commands.Origin);
		}
		/// <summary>
		/// An id attribute overrides the filter, and the targets become just that item. If the
		/// lookup yields no Item, the is Item check skips the entry.
		/// </summary>
		private static void GainCap(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			string id = reader.GetAttribute("id");
			if (id != null)
			{
				Item target = Collection.GetObject<Item>(id);
				targets = new List<Base>();
				targets.Add(target);
			}
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Item)
				{
					Item target = targets[i] as Item;
					ItemModifier m = Factory.CreateItemModifier(reader.ReadSubtree(), target.Id);
					
					// Caps apply only to items with a limited Amount, and never to the
					// resource_gem or resource_essence ids. The new cap is the modifier's Add()
					// value, tagged "game".
					if (target.Amount != null && !target.Amount.Unlimited && target.Id != "resource_gem" && target.Id != "resource_essence")
					{
						target.SetCap(m.Add(), "game");
					}
				}
			}

			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay());
				}
			}
		}

		/// <summary>
		/// Adds the id to each target's Memory, creating the list on first use. The Contains check
		/// means repeated commands leave a single entry.
		/// </summary>
		private static void GainAddMemory(string xml)
		{
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string id = reader.GetAttribute("id");
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i].Memory == null)
				{
					targets[i].Memory = new List<string>();
				}
				
				if (!targets[i].Memory.Contains(id))
				{
					targets[i].Memory.Add(id);
				}
			}
		}

		/// <summary>
		/// Removes the id from each target that holds it; targets without a Memory list are left as
		/// they are.
		/// </summary>
		private static void GainRemoveMemory(string xml)
		{
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string id = reader.GetAttribute("id");
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i].Memory != null && targets[i].Memory.Contains(id))
				{
					targets[i].Memory.Remove(id);
				}
			}
		}

		/// <summary>
		/// Opens the device mail client with a prefilled feedback subject; the element's content is
		/// not read.
		/// </summary>
		private static void GainSupport(string xml)
		{
			Application.OpenURL(string.Format("mailto:support@studio.example?subject=Feedback%20Tinker%20Island"));
		}

		/// <summary>
		/// Opens the friend invite of the Facebook connection held by SocialManager.
		/// </summary>
		private static void GainInviteFriends(string xml)
		{
			BaseConnection c = SocialManager.GetConnection<FacebookConnection>();
			FacebookConnection fb = c as FacebookConnection;
			fb.InviteFriends();
		}

		/// <summary>
		/// Logs a social_event analytics entry with its context, then opens the page through an app
		/// URI scheme.
		/// </summary>
		private static void GainLikePage(string xml)
		{
			AnalyticsManager.SendEvent("social_event",
			                           new Dictionary<string, object> {{ "context", "FB like page" }});
			Application.OpenURL(string.Format("fb://page/000000000000000"));
		}

		/// <summary>
		/// Logs a social_event analytics entry, then opens the store listing through the market
		/// scheme, using the app's own bundle identifier.
		/// </summary>
		private static void GainRateApp(string xml)
		{
			AnalyticsManager.SendEvent("social_event",
			                           new Dictionary<string, object> {{ "context", "Rate App" }});
			Application.OpenURL(string.Format("market://details?id={0}", Application.bundleIdentifier));
		}
		
		/// <summary>
		/// Loads the command into an XmlDocument whose first child is the command element. A
		/// service of facebook or kongregate connects that SocialManager connection if one exists;
		/// any other or missing service does nothing.
		/// </summary>
		private static void GainLogin(string xml)
		{
			XmlNode node = Factory.CreateXmlDocument(xml);
			node = node.FirstChild;
			
			string service = node.Attributes["service"] != null ? node.Attributes["service"].Value : null;
			if (!string.IsNullOrEmpty(service))
			{
				switch (service)
				{
					case "facebook":
						FacebookConnection fc = SocialManager.GetConnection<FacebookConnection>();
						if (fc != null)
						{
							fc.Connect();
						}
						break;
				case "kongregate":
					KongregateConnection kc = SocialManager.GetConnection<KongregateConnection>();
					if (kc != null)
					{
						kc.Connect();
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Each use* attribute is optional: bool.TryParse fails on a missing or non-boolean value,
		/// which leaves that world flag unchanged and queues no refresh. For example,
		/// useBottle="true" sets UseBottle and queues a Camp view refresh, while useBottle="yes"
		/// changes nothing. These refreshes are queued whatever IsNew holds.
		/// </summary>
		private static void GainWorld(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			
			bool useParts = false;
			if (bool.TryParse(reader.GetAttribute("useParts"), out useParts))
			{
				Collection.GameData.World.UseParts = useParts;

				AnimationSequence.Add(Game.ExploreView.RefreshDelay());
				AnimationSequence.Add(Game.BuildView.RefreshDelay());

			}
			
			bool useSteamEngine = false;
			if (bool.TryParse(reader.GetAttribute("useSteamEngine"), out useSteamEngine))
			{
				Collection.GameData.World.UseSteamEngine = useSteamEngine;
				AnimationSequence.Add(Game.CampView.RefreshDelay());
			}
			
			bool useBottle = false;
			if (bool.TryParse(reader.GetAttribute("useBottle"), out useBottle))
			{
				Collection.GameData.World.UseBottle = useBottle;
				AnimationSequence.Add(Game.CampView.RefreshDelay());
			}
			
			bool usePackage = false;
			if (bool.TryParse(reader.GetAttribute("usePackage"), out usePackage))
			{
				Collection.GameData.World.UsePackage = usePackage;
				AnimationSequence.Add(Game.CampView.RefreshDelay());
			}

			bool useNewBuyerPack = false;
			if (bool.TryParse(reader.GetAttribute("useNewBuyerPack"), out useNewBuyerPack))
			{
				Collection.GameData.World.UseNewBuyerPack = useNewBuyerPack;
				AnimationSequence.Add(Game.CampView.RefreshDelay());
			}

			bool usePearls = false;
			if (bool.TryParse(reader.GetAttribute("usePearls"), out usePearls))
			{
				Collection.GameData.World.UsePearls = usePearls;
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0.5f));
			}

			bool useHeal = false;
			if (bool.TryParse(reader.GetAttribute("useHeal"), out useHeal))
			{
				Collection.GameData.World.UseHeal = useHeal;
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0.5f));
			}

			bool useGarden = false;
			if (bool.TryParse(reader.GetAttribute("useGarden"), out useGarden))
			{
				Collection.GameData.World.UseGarden = useGarden;
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0.5f));
			}
		}
		
		/// <summary>
		/// Resolves from and to through Collection. Two Locations are upgraded through
		/// Commands.Upgrade with true, and both are queued for refresh when IsNew is set. Two
		/// Persons are upgraded with no refresh, and any other pairing does nothing.
		/// </summary>
		private static void GainUpgrade(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string fromId = reader.GetAttribute("from");
			string toId = reader.GetAttribute("to");

			Base from = Collection.GetObject(fromId);
			Base to = Collection.GetObject(toId);

			if (from is Location && to is Location)
			{
				Commands.Upgrade(from as Location, to as Location, true);

				if (Gain.IsNew)
				{
					List<Base> groupsForRefresh = new List<Base>();
					groupsForRefresh.Add(from as Location);
					groupsForRefresh.Add(to as Location);
					foreach (BasicView view in Game.GetGroupsToBeRefreshed(groupsForRefresh))
					{
						AnimationSequence.Add(view.RefreshDelay(0.1f));
					}
				}
		}
			
			if (from is Person && to is Person)
			{
				Commands.Upgrade(from as Person, to as Person);
			}
		}
		
		/// <summary>
		/// Unlocks every filtered target. For targets that become new, when Commands.UseAnimation
		/// is set, it plays a selection and an icon flight from the origin's view to the unlocked
		/// location's view.
		/// </summary>
		private static void GainUnlock(string xml)
		{
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < targets.Count; i++)
			{
				LockExtension.Unlock(targets[i]);
				Person person = (targets[i] as Person);
				// Analytics records a person unlock only for a non-vanilla person with no
				// Generated value.
				if ((person != null) && (person.IsVanilla() == false) && String.IsNullOrEmpty(person.Generated))
				{
					AnalyticsManager.SurvivorUnlock(person.Id, "normal gameplay");
				}
				// A target counts as new only while Gain.IsNew is set and its Lock collection
				// holds exactly one entry after unlocking.
				targets[i].IsNew = Gain.IsNew && targets[i].Lock.Count == 1f;

				if (targets[i].IsNew)
				{
					if (Commands.UseAnimation)
					{
						// Returns to the main screen first, then finds the origin Location: the
						// origin itself, or the Location of an origin Story. Any other origin gets
						// no icon flight.
						AnimationSequence.Add(Game.CloseToMain());
						Location origLocation = null;
						if ((Commands.Origin != null) && (Commands.Origin is Location))
						{
							origLocation = Commands.Origin as Location;
						}
						else if (Commands.Origin is Story)
						{
							origLocation = (Commands.Origin as Story).Location;
						}

						Location updatedLocation = null;
						if ((targets[i] != null) && (targets[i] is Location))
						{
							updatedLocation = (targets[i] as Location);
						}

						if ((origLocation != null) && (updatedLocation != null))
						{
							RectTransform fromTransform = null;
							RectTransform toTransform = null;

							// The origin's view is selected and focused before the icon flies. An
							// Explore origin is focused only if it is unlocked, and a Forage
							// origin ends this target's animation.
							if (origLocation is Explore)
							{
								fromTransform = Game.ExploreView.HandleView.AnimationTarget;
								AnimationSequence.Add(Game.ExploreView.SelectDelay(origLocation as Explore));
								if (!origLocation.IsLocked())
								{
									AnimationSequence.Add(Game.ExploreView.FocusDelay(origLocation as Explore));
								}
								AnimationSequence.Add(Game.ExploreView.HandleView.RefreshDelay(0f, 0.2f));
							}
							else if (origLocation is Forage)
							{
								continue;
							}
							else if (origLocation is Build)
							{
								fromTransform = Game.BuildView.HandleView.AnimationTarget;
								AnimationSequence.Add(Game.BuildView.SelectDelay(origLocation as Build));
								AnimationSequence.Add(Game.BuildView.FocusDelay(origLocation as Build));
								AnimationSequence.Add(Game.BuildView.HandleView.RefreshDelay(0f, 0.2f));
							}
							else if (origLocation is Labor)
							{
								fromTransform = Game.LaborView.HandleView.AnimationTarget;
								AnimationSequence.Add(Game.LaborView.SelectDelay(origLocation as Labor));
								AnimationSequence.Add(Game.LaborView.FocusDelay(origLocation as Labor));
								AnimationSequence.Add(Game.LaborView.HandleView.RefreshDelay(0f, 0.2f));
							}

							// No icon flies between locations of the same kind or into an Explore.
							// For example, Build to Labor flies from the Build handle to the Labor
							// handle, while Build to Build stops here. Each continue skips only
							// the rest of this target, so the refresh after the loop still covers
							// it.
							if (updatedLocation.GetType() == origLocation.GetType())
							{
								continue;
							}
							else if (updatedLocation is Explore)
							{
								continue;
							}
							else if (updatedLocation is Forage)
							{
								toTransform = Game.ForageView.HandleView.AnimationTarget;
							}
							else if (updatedLocation is Build)
							{
								toTransform = Game.BuildView.HandleView.AnimationTarget;
							}
							else if (updatedLocation is Labor)
							{
								toTransform = Game.LaborView.HandleView.AnimationTarget;
							}

							if (updatedLocation.IsNew)
							{
								AnimationSequence.AnimateIcon(updatedLocation as Base, fromTransform, toTransform);
							}
						}
					}
				}
			}

			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay(0.1f));
				}
			}
		}

		/// <summary>
		/// Locks each filtered target with the extension that fits its kind: LocationExtension for
		/// locations, PersonExtension for people, and LockExtension for anything else.
		/// </summary>
		private static void GainLock(string xml)
		{
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Location)
				{
					Location l = targets[i] as Location;
					LocationExtension.Lock(l);
				}
				else if (targets[i] is Person)
				{
					Person p = targets[i] as Person;
					PersonExtension.Lock(p);
				}
				else
				{
					LockExtension.Lock(targets[i]);
				}
			}

			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay(0.1f));
				}
			}
		}
		
		/// <summary>
		/// The story takes its progress from the stored trigger. An occupied origin Location passes
		/// its assigned people, and an unoccupied one passes no people. A Person origin passes only
		/// that person with no location, and any other origin passes null for both.
		/// </summary>
		private static void GainStory(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string id = reader.GetAttribute("id");

			float progress = currentTriggeredWant.checkInfo.progress;
			Location location = null;
			List<Person> people = null;
			if (Commands.Origin is Location)
			{
				location = Commands.Origin as Location;
				if (location.IsOccupied())
				{
					people = location.Assignment.People.ToList();
				}
			}
			else if (Commands.Origin is Person)
			{
				location = null;
				people = new List<Person>{ Commands.Origin as Person };
			}
			
			Commands.CreateStory(id, location, people, progress);
		}

		private static void GainItemModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			List<Base> targets = Filter.Parse(xml, Commands.Origin);

			string id = reader.GetAttribute("id");
			// As in GainCap, an id attribute replaces the filtered targets with that single item.
			if (id != null)
			{
				Item target = Collection.GetObject<Item>(id);
				targets = new List<Base>();
				targets.Add(target);
			}
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Item)
				{
					Item target = targets[i] as Item;
					ItemModifier m = Factory.CreateItemModifier(reader.ReadSubtree(), target.Id);

					if (target.Amount != null && !target.Amount.Unlimited)
					{
						// The change is logged by the sign of Add().current: 5 logs Harvested,
						// while 0 or -3 logs Consumed. A ShopItem origin always logs Buy.
						ResourceChangeType type = m.Add().current > 0f ? ResourceChangeType.Harvested : ResourceChangeType.Consumed;
						if ((Commands.Origin != null) && (Commands.Origin is ShopItem))
						{
							type = ResourceChangeType.Buy;
						}
						target.Change(m.Add(), type);

						// An item that is locked but no longer empty after the change is unlocked,
						// so a first gain reveals it.
						if (target.IsLocked() && !target.Amount.IsEmpty())
						{
							target.Unlock();
						}
					}
				}
			}

			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay());
				}
			}
		}

		/// <summary>
		/// Places the reader on the command element and lets Factory build the modifier from its
		/// subtree; FindEnergyModifiers drops a null result.
		/// </summary>
		private static EnergyModifier GetEnergyModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			EnergyModifier modifier = Factory.CreateEnergyModifier(reader.ReadSubtree());
			return modifier;
		}

		/// <summary>
		/// Same as GetEnergyModifier, for skill modifiers.
		/// </summary>
		private static SkillModifier GetSkillModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			SkillModifier modifier = Factory.CreateSkillModifier(reader.ReadSubtree());
			return modifier;
		}

		/// <summary>
		/// A single modifier object is built, and that same instance is added to every Person
		/// target. Other targets get no modifier but are still passed to the refresh.
		/// </summary>
		private static void GainSkillModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			SkillModifier modifier = Factory.CreateSkillModifier(reader.ReadSubtree());
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Person)
				{
					Person p = targets[i] as Person;
					p.Add(modifier);
				}
			}
			
			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay());
				}
			}
		}
		
		/// <summary>
		/// Works like GainSkillModifier for energy, and also refreshes the people view directly
		/// even when IsNew is false.
		/// </summary>
		private static void GainEnergyModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			EnergyModifier modifier = Factory.CreateEnergyModifier(reader.ReadSubtree());
			List<Base> targets = Filter.Parse(xml, Commands.Origin);

			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Person)
				{
					Person p = targets[i] as Person;
					p.Add(modifier);
				}
			}
			
			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay());
				}
			}

			Game.PeopleView.Refresh();
		}

		/// <summary>
		/// Applies the modifier to every cost entry of each Build target; other targets, and builds
		/// without Cost, are skipped.
		/// </summary>
		private static void GainItemAmountModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			ItemAmountModifier modifier = Factory.CreateItemAmountModifier(reader.ReadSubtree());
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Build)
				{
					Build b = targets[i] as Build;
					if (b.Cost != null)
					{
						for (int j = 0; j < b.Cost.Count; j++)
						{
							b.Cost[j].Change(modifier);
						}
					}
				}
			}

			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay());
				}
			}
		}

		/// <summary>
		/// Scales the remaining time by 1 + PercentMax. A 10-minute countdown with PercentMax -0.2
		/// becomes 8 minutes, and one with 0.5 becomes 15. An Explore has both its Discover and
		/// Search countdowns scaled.
		/// </summary>
		private static void GainDurationModifier(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			DurationModifier modifier = Factory.CreateDurationModifier(reader.ReadSubtree());
			List<Base> targets = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] is Location)
				{
					Location l = targets[i] as Location;
					TimeSpan time = TimeSpan.Zero;
					Explore ex = l as Explore;
					if (ex != null)
					{
						if (ex.Discover != null && ex.Discover.Duration != null)
						{
							time = TimeSpan.FromTicks((long)(ex.Discover.Duration.Countdown().Ticks * (1f + modifier.PercentMax)));
							ex.Discover.Duration.Countdown(time);
						}

						if (ex.Search != null && ex.Search.Duration != null)
						{
							time = TimeSpan.FromTicks((long)(ex.Search.Duration.Countdown().Ticks * (1f + modifier.PercentMax)));
							ex.Search.Duration.Countdown(time);
						}
					}
					else if (l.Duration != null)
					{
						// Locations other than Explore scale the value returned by
						// DurationExtension.Duration and store it as the new countdown.
						time = TimeSpan.FromTicks((long)(DurationExtension.Duration(l).Ticks * (1f + modifier.PercentMax)));
						l.Duration.Countdown(time);
					}
				}
			}
			
			if (Gain.IsNew)
			{
				foreach (BasicView view in Game.GetGroupsToBeRefreshed(targets))
				{
					AnimationSequence.Add(view.RefreshDelay());
				}
			}
		}
		/// <summary>
		/// num is read with Int32.TryParse, so a missing or non-numeric value generates 0 potions.
		/// </summary>
		private static void GainPotions(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string num = reader.GetAttribute("num");
			int numToGenerate = 0;
			Int32.TryParse(num, out numToGenerate);
			reader.Close();
			BuffHelper.GeneratePotions(numToGenerate);


			
			RectTransform fromTransform = Game.BuildView.HandleView.AnimationTarget;
			RectTransform toTransform = Game.ForageView.HandleView.AnimationTarget;

			// The potion icon flies from the Build handle to the Forage handle only when the
			// origin is a Build and the fight view is not active.
			Build build = Commands.Origin as Build;
			if(build != null && !FightView.instance.gameObject.activeSelf)
			{
				AnimationSequence.Add(Game.CloseToMain());

				fromTransform = Game.BuildView.HandleView.AnimationTarget;
				AnimationSequence.Add(Game.BuildView.SelectDelay(build));
				AnimationSequence.Add(Game.BuildView.FocusDelay(build));
				AnimationSequence.Add(Game.BuildView.HandleView.RefreshDelay(0f, 0.2f));

				AnimationSequence.AnimateIcon("consumables_potion_red", fromTransform, toTransform);
			}
		}

		/// <summary>
		/// Handles num the same way as GainPotions, but plays no animation.
		/// </summary>
		private static void GainPearls(string xml)
		{
			XmlReader reader = Factory.CreateXMLReader(xml);
			reader.Read();
			string num = reader.GetAttribute("num");
			int numToGenerate = 0;
			Int32.TryParse(num, out numToGenerate);
			reader.Close();
			BuffHelper.GeneratePearls(numToGenerate);
		}
	}
}
