/*
 * Builds the game's data model from XML and keeps saved games consistent with it. CreateCookBook
 * parses the main data file, plus optional camp and map layouts, into the static
 * Collection.CookBook, and a new GameData shares the cookbook's object dictionaries.
 * CreateAddendum parses a second file against that cookbook and ApplyAddendum merges it in.
 * BeforeSerialize strips cookbook-derived values from non-generated objects before saving, and
 * AfterDeserialize copies them back from the cookbook after loading, so the two must handle the
 * same properties. Upgrade then migrates a loaded save to the current cookbook in a fixed order,
 * while the per-type Create methods share CreateBase, CreateAmount and CreateModifier for common
 * attributes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DriftwoodIsland.Logic;
using System.Reflection;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Generates object with data that it reads from provided XML string
	/// </summary>
	public class Factory
	{
		#region PUBLIC:

		public Factory()
		{

		}
		/// <summary>
		/// Parses a version number for a cookbook.xml file
		/// </summary>
		/// <returns>The version.</returns>
		/// <param name="xml">Xml.</param>
		public CookBookVersion GetVersion (string xml)
		{
			var version = new CookBookVersion ();
			XmlReader xmlReader = CreateXMLReader (xml);
			// Scans forward only until the first element named content that has attributes, then
			// stops; if there is none, the returned version keeps its defaults. A missing or
			// non-numeric version or revision becomes 0 because int.TryParse writes 0 on failure,
			// and an empty tag is stored as null. So content version="12" with no revision yields
			// Version 12, Revision 0, Tag null.
			while (xmlReader.Read ()) {
				if (xmlReader.Name == "content" && xmlReader.HasAttributes) {
					int cookVersion = 0;
					int cookRevision = 0;
					int.TryParse (xmlReader.GetAttribute ("version"), out cookVersion);
					version.Version = cookVersion;
					int.TryParse( xmlReader.GetAttribute ("revision"), out cookRevision);
					version.Revision = cookRevision;

					string cookTag = xmlReader.GetAttribute("tag");
					version.Tag = (string.IsNullOrEmpty(cookTag)) ? (null) : (cookTag);
					break;
				}
			}
			return version;

		}

		/// <summary>
		/// Guards BeforeSerialize only; AfterDeserialize has its own lock object, so each lock only
		/// serializes concurrent calls of its own method and the two methods can still overlap.
		/// </summary>
		private readonly object beforeSerializeLock = new object();
		/// <summary>
		/// Prepares game data for saving by clearing, in place, every value the cookbook can supply
		/// again. Only objects with an empty Generated field are cleared, because generated objects
		/// have no cookbook entry to restore from. Properties are found by name through reflection,
		/// so a type lacking one is skipped. Every property nulled here must also be copied back in
		/// AfterDeserialize or it stays null after loading. The method ends by storing labor
		/// tracking, the Hourglass clock, achievements and want amounts into the game data.
		/// </summary>
		public void BeforeSerialize (GameData gameData)
		{
			lock (beforeSerializeLock)
			{
				if (gameData == null) {
					return;
				}
				foreach (var pair in gameData.Objects) {
					if(string.IsNullOrEmpty(pair.Value.Generated))
					{
						Base obj = pair.Value;
						// Id can be cleared because the dictionary key still holds it, and
						// AfterDeserialize finds the cookbook entry by that key.
						obj.Id = null;
						obj.Group = null;
						var descriptionProperty = obj.GetType().GetProperty("DescriptionInfo");
						if(descriptionProperty != null)
						{
							descriptionProperty.SetValue(obj, null, null);
						}
						var iconProperty = obj.GetType().GetProperty("IconInfo");
						if(iconProperty != null)
						{
							iconProperty.SetValue(obj, null, null);
						}
						var lookInfoProperty = obj.GetType().GetProperty("LookInfo");
						if(lookInfoProperty != null)
						{
							lookInfoProperty.SetValue(obj, null, null);
						}
						var tierProperty = obj.GetType().GetProperty("Tier");
						if(tierProperty != null)
						{
							tierProperty.SetValue(obj, null, null);
						}
						var slotsProperty = obj.GetType().GetProperty("Slots");
						if(slotsProperty != null)
						{
							slotsProperty.SetValue(obj, null, null);
						}
						var limitProperty = obj.GetType().GetProperty("Limit");
						if(limitProperty != null)
						{
							limitProperty.SetValue(obj, null, null);
						}
						var dynamicProperty = obj.GetType().GetProperty("DynamicCost");
						if(dynamicProperty != null)
						{
							dynamicProperty.SetValue(obj, null, null);
						}
					}
				}
				// Story text is rebuilt after loading from the cookbook recipe with the same story
				// Id, so only generated stories keep their Content in the save.
				if(gameData.Stories != null && gameData.Stories.Count > 0)
				{
					foreach(var pair in gameData.Stories)
					{
						if(string.IsNullOrEmpty(pair.Value.Generated))
						{
							pair.Value.Content = null;
						}
					}
				}
				// These values live in singletons and static clock state rather than in gameData,
				// so they are captured at save time.
				gameData.World.LaborTracking = LaborManager.instance.Save();
				gameData.World.GameStart = Hourglass.Start;
				gameData.World.TimeOffset = Hourglass.Offset;
				gameData.Achievements = AchievementManager.instance.Save();
				// Copies the cookbook's current want amounts into gameData.WantAmounts, so the
				// save holds want progress by want Id.
				SaveWantsToGameData(gameData);
			}
		}

		private readonly object afterserializeLock = new object();
		/// <summary>
		/// Reverses BeforeSerialize after a save is loaded. It walks the cookbook objects, and for
		/// every one whose key is also in the loaded data it copies Id, Group and the same seven
		/// reflected properties from the cookbook instance. The property is looked up on the
		/// cookbook object's type and applied to the loaded object, so both must expose it.
		/// Non-generated stories get their Content back from Collection.CookBook.Recipes by story
		/// Id. Collection.CookBook must therefore be built before this runs.
		/// </summary>
		public void AfterDeserialize (GameData gameData)
		{
			lock(afterserializeLock)
			{
				foreach (var pair in Collection.CookBook.Objects) {
					Base objectDataBase = pair.Value;
					Base loadedData = null;

					Type objType = objectDataBase.GetType();

					// Cookbook objects with no entry in the loaded data are skipped here, and
					// loaded objects with no cookbook key are left untouched.
					if (gameData.Objects.TryGetValue (pair.Key, out loadedData)) {
						loadedData.Id = objectDataBase.Id;
						loadedData.Group = objectDataBase.Group;
						var descriptionProperty = objType.GetProperty ("DescriptionInfo");
						if (descriptionProperty != null) {
							// For reference-type properties the loaded object receives the same
							// instance the cookbook holds, so such values are shared between
							// cookbook and game data.
							descriptionProperty.SetValue (loadedData, descriptionProperty.GetValue (objectDataBase, null), null);
						}
						var iconProperty = objType.GetProperty("IconInfo");
						if(iconProperty != null)
						{
							iconProperty.SetValue(loadedData, iconProperty.GetValue(objectDataBase, null), null);
						}
						var lookInfoProperty = objType.GetProperty("LookInfo");
						if(lookInfoProperty != null)
						{
							lookInfoProperty.SetValue(loadedData, lookInfoProperty.GetValue(objectDataBase, null), null);
						}
						var tierProperty = objType.GetProperty("Tier");
						if(tierProperty != null)
						{
							tierProperty.SetValue(loadedData, tierProperty.GetValue(objectDataBase, null), null);
						}
						var slotsProperty = objType.GetProperty("Slots");
						if(slotsProperty != null)
						{
							slotsProperty.SetValue(loadedData, slotsProperty.GetValue(objectDataBase, null), null);
						}
						var limitProperty = objType.GetProperty("Limit");
						if(limitProperty != null)
						{
							limitProperty.SetValue(loadedData, limitProperty.GetValue(objectDataBase, null), null);
						}
						var dynamicProperty = objType.GetProperty("DynamicCost");
						if(dynamicProperty != null)
						{
							dynamicProperty.SetValue(loadedData, dynamicProperty.GetValue(objectDataBase, null), null);
						}
					}
				}
				if(gameData.Stories != null && gameData.Stories.Count > 0)
				{
					foreach(var pair in gameData.Stories)
					{
						if(!string.IsNullOrEmpty(pair.Value.Generated))
						{
							continue;
						}
						Recipe recipe = null;
						if(Collection.CookBook.Recipes.TryGetValue(pair.Value.Id, out recipe))
						{
							pair.Value.Content = recipe.Content;
						}
					}
				}

				Hourglass.Start = gameData.World.GameStart;
				// When the clock is enforced, the saved offset is ignored and reset to zero;
				// otherwise the saved offset is restored along with the saved start.
				if (!Hourglass.IsEnforced) {
					Hourglass.Offset = gameData.World.TimeOffset;
				} else {
					Hourglass.Offset = TimeSpan.Zero;
				}
			}
		}

		/// <summary>
		/// Mirrors cookbook want amounts into gameData.WantAmounts by want Id. A present want that
		/// CanRemove is deleted. A want that cannot be removed is updated if present or added if
		/// absent. A removable want that is absent is left out. New entries start with Max and
		/// RawCurrent both equal to the want's current amount, so a want at 1 produces an Amount
		/// with Max 1 and RawCurrent 1.
		/// </summary>
		public void SaveWantsToGameData(GameData gameData)
		{
			foreach (var pair in Collection.CookBook.Wants) {
				// game data contains the want and i should not be saved
				if (gameData.WantAmounts.ContainsKey(pair.Value.Id) && pair.Value.CanRemove()) {
					gameData.WantAmounts.Remove(pair.Value.Id);
				} 
				// game data contains the want and I should be saved
				else if (gameData.WantAmounts.ContainsKey(pair.Value.Id) && !pair.Value.CanRemove()) {
					// Only RawCurrent and Unlimited are updated for existing entries; the stored
					// Max keeps the value it had when the entry was added.
					gameData.WantAmounts [pair.Value.Id].RawCurrent = pair.Value.Amount.RawCurrent;
					gameData.WantAmounts [pair.Value.Id].Unlimited = pair.Value.Amount.Unlimited;
				} 
				// game data doesnt contain the want and should be saved
				else if(!gameData.WantAmounts.ContainsKey(pair.Value.Id)  && !pair.Value.CanRemove()) {
					Amount amount = new Amount ();
					amount.Max = pair.Value.Amount.Current;
					amount.RawCurrent = pair.Value.Amount.Current;
					amount.Unlimited = pair.Value.Amount.Unlimited;
					gameData.WantAmounts.Add (pair.Value.Id, amount);
				}
			}	
		}

		/// <summary>
		/// Inverse of SaveWantsToGameData: copies saved amounts back onto the cookbook wants.
		/// Nothing happens when WantAmounts is null or empty, so such a save leaves the cookbook
		/// wants at their parsed defaults. With at least one entry, every cookbook want missing
		/// from the save is reset to a current of 0 and not unlimited.
		/// </summary>
		public void LoadWantsToCookbook(GameData gameData)
		{
			if (gameData.WantAmounts != null && gameData.WantAmounts.Count > 0)
			{
				foreach(var pair in Collection.CookBook.Wants) 
				{
					Amount amount = null;
					if(gameData.WantAmounts.TryGetValue(pair.Value.Id, out amount))
					{
						// Writes the saved Current, not the saved RawCurrent, into the cookbook's
						// RawCurrent.
						pair.Value.Amount.RawCurrent = amount.Current;
						pair.Value.Amount.Unlimited = amount.Unlimited;
					}
					else // the want is not found in the game data, reset the want.
					{
						pair.Value.Amount.Unlimited = false;
						pair.Value.Amount.RawCurrent = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Generated objects have no cookbook entry, so their wants do not come from cookbook
		/// parsing and are registered here. Only generated Build and FriendExplore objects register
		/// anything; null entries and cookbook objects are skipped.
		/// </summary>
		public void RegisterGeneratedWants ()
		{
			foreach (var pair in Collection.GameData.Objects) {
				Base obj = pair.Value;
				if (obj == null) {
					continue;
				}

				if (string.IsNullOrEmpty (obj.Generated)) {
					continue;
				}

				var build = obj as Build;
				if (build != null) {
					BuffHelper.RegisterWant (build);
				}

				var friendExplore = obj as FriendExplore;
				if (friendExplore != null) {
					ExploreHelper.RegisterFriendExploreWants (friendExplore);
				}
			}
		}
			
		/// <summary>
		/// Refreshes the localized title, subtitle and description for items, locations and people
		/// in Collection.GameData, using each stored translation id greater than zero. A text field
		/// whose id is 0 keeps its current value. The objects are copied into a list first. If an
		/// object matches more than one of the three types, the later cast wins, so Person
		/// overrides Location and Item.
		/// </summary>
		public void Localize(GameData gameData)
		{
			List<Data.Base> objects = Collection.GameData.Objects.Values.ToList ();
			foreach(Base obj in objects)
			{
				Data.DescriptionInfo info = null;
				// lookup for descriptioninfo in items, locations n people
				Data.Item item = obj as Data.Item;
				if(item != null)
				{
					info = item.DescriptionInfo;
				}

				Data.Location location = obj as Data.Location;
				if(location != null)
				{
					info = location.DescriptionInfo;
				}

				Data.Person person = obj as Data.Person;
				if(person != null)
				{
					info = person.DescriptionInfo;
				}

				// if the info is null continue
				if(info == null)
				{
					continue;
				}

				if(info.DescriptionId > 0)
				{
					info.Description = Localization.Get(info.DescriptionId);
				}

				if(info.TitleId > 0)
				{
					info.Title = Localization.Get(info.TitleId);
				}

				if(info.SubtitleId > 0)
				{
					info.Subtitle = Localization.Get(info.SubtitleId);
				}
			}

		}

        #region Create Addendum
        /// <summary>
        /// Rebuilds the base cookbook into Collection from cookbokXml, then parses addendumXml into
        /// a separate CookBook that is returned unmerged; ApplyAddendum does the merge. The base
        /// must be rebuilt first because Create resolves item references through FindItem, which
        /// looks objects up in Collection. Besides the data groups, the addendum accepts override
        /// elements that fill c.VersionOverride. CreateCookBook also replaces Collection.GameData
        /// with a new GameData.
        /// </summary>
        public CookBook CreateAddendum(string cookbokXml, string addendumXml)
        {
            CreateCookBook(cookbokXml);

            CookBook c = new CookBook();

            CookBookVersion version = GetVersion(addendumXml);
            c.Version = version.Version;
            c.Revision = version.Revision;
            c.Tag = version.Tag;

            c.VersionOverride = new VersionOverride();
            
            // Same group names as CreateCookBook's list, plus override; elements with any other
            // name are passed over by the outer Read loop.
            List<string> availableOptions = new List<string>(new string[] {"explore", "forage", "build", "consume", "person", "resource", "part", "food", "key", "tool", "hat", "buff", "want", "story", "shopItem", "labor", "mech", "override"});

			XmlReader recipe_reader = CreateXMLReader(addendumXml);

			while ( recipe_reader.Read() )
            {
                // Each recipe is read through its own subtree reader, and the subtree is closed
                // before the main reader is used again, because the main reader must not be moved
                // while a subtree reader is open.
                while ( recipe_reader.NodeType == XmlNodeType.Element && availableOptions.IndexOf(recipe_reader.Name) > -1)
                {
					XmlReader subTree = recipe_reader.ReadSubtree ();
					Recipe recipe = CreateRecipe (subTree);
                    subTree.Close();

					if (recipe_reader.Name == "override")
					{
                        
						Debug.LogFormat("{0} {1} {2}", recipe_reader.GetAttribute("name"), recipe_reader.GetAttribute("use"), recipe_reader.GetAttribute("value"));
						// Attributes are read from the main reader after the subtree is closed.
						// Override names without a case change nothing. When an attribute fails to
						// parse, the defaults are: steamEngine use true; halfCost use false with a
						// cost of 9; rushType Seconds.
						switch(recipe_reader.GetAttribute("name"))
						{
							case "steamEngine":
								bool useSteamEngine = true;
								
								if(!(Boolean.TryParse(recipe_reader.GetAttribute("use"), out useSteamEngine)))
								{
									Log.log(this, "fallback");
									useSteamEngine = true;
								}
								
								c.VersionOverride.UseSteamEngine = useSteamEngine;
								break;
							case "halfCost":
							
								bool useHalfCost = false;
								
								if(!(Boolean.TryParse(recipe_reader.GetAttribute("use"), out useHalfCost)))
								{
									Log.log(this, "fallback");
									useHalfCost = false;
								}
								
								c.VersionOverride.UseHalfRushCost  = useHalfCost;
							
								int halfCost = 9;
								
								if(!(Int32.TryParse(recipe_reader.GetAttribute("value"), out halfCost)))
								{
									Log.log(this, "fallback");
									halfCost = 9;
								}
								
								c.VersionOverride.HalfRushCost = halfCost;
								break;
							case "rushType":
								bool useRushType = false;
								
								if(!(Boolean.TryParse(recipe_reader.GetAttribute("use"), out useRushType)))
								{
									Log.log(this, "fallback");
									useRushType = false;
								}
								RushType rushType = RushType.Seconds;
								if(useRushType)
								{
									try
									{
									// Only parsed when use is true. Enum.Parse ignores case here,
									// and a missing or unknown value throws, is caught, and leaves
									// Seconds.
									rushType = (RushType)(Enum.Parse(typeof(RushType), recipe_reader.GetAttribute("value"), true));
									}
									catch
									{
										rushType = RushType.Seconds;
									}
								}
								
								c.VersionOverride.RushType = rushType;
								break;
						}
						// Leaves the inner while after an override so the outer Read moves on to
						// the next node; override elements never create objects.
						break;
					}
					
                    // Shop items are kept apart from Objects. Dictionary.Add throws on a repeated
                    // id, so the addendum may define each id only once in each dictionary.
                    if (recipe.Group == "shopItem")
                    {
                        ShopItem item = (ShopItem)Create(recipe);
                        c.ShopItems.Add(item.Id, item);
                    }
                    else
                    {
                        Base Object = Create(recipe);

                        if (Object == null)
                        {
							Log.log(this, "error on {0}", new object[]{recipe.Group});
                        }
                        else
                        {
                            c.Objects.Add(Object.Id, Object);

                            var person = Object as Person;
                            if (person != null)
                            {
                                // Each person also gets a rehab location, so the addendum has a
                                // rehab entry under the same id that CreateCookBook creates for
                                // the base person.
                                var rehab = CreateRehab(person);
                                c.Objects.Add(rehab.Id, rehab);
                            }
                        }
                    }
                }
            }

            recipe_reader.Close();
			
			
			Log.log(this, c.VersionOverride.UseSteamEngine);
			Log.log(this, c.VersionOverride.UseHalfRushCost);
			Log.log(this, c.VersionOverride.HalfRushCost);
			Log.log(this, c.VersionOverride.RushType.ToString());

            return c;
        }
        #endregion

        /// <summary>
        /// Parses the full data file into a new Collection.CookBook and a new Collection.GameData.
        /// IsCreatingCookbok stays true for the whole call, and Upgrade checks it to skip its
        /// per-save steps. Optional campXml and mapXml fill the camp and map slot layouts. Both
        /// layouts look up already parsed objects by id, so the data file must be processed first.
        /// The call ends by seeding GameData.WantAmounts from the new wants.
        /// </summary>
        public void CreateCookBook(string dataXml, string mapXml = null, string campXml = null)
        {
            Collection.IsCreatingCookbok = true;

            Collection.GameData = new GameData();
			Collection.CookBook = new CookBook ();

			// Both point at the same dictionary instances, so any entry added to the cookbook is
			// visible in the game data too.
			Collection.GameData.Objects = Collection.CookBook.Objects;
			Collection.GameData.Groups = Collection.CookBook.Groups;

            CookBookVersion version = GetVersion(dataXml);
            Collection.CookBook.Version = version.Version;
            Collection.CookBook.Revision = version.Revision;
            Collection.CookBook.Tag = version.Tag;

            XmlReader dataReader = CreateXMLReader (dataXml);

            List<string> availableOptions = new List<string>(new string[] {"explore", "forage", "build", "consume", "person", "resource", "part", "food", "key", "tool", "hat", "buff", "want", "story", "shopItem", "labor", "mech"});

            while (dataReader.Read())
            {
                if (dataReader.NodeType == XmlNodeType.Element && dataReader.Name == "init")
                {
                    // ReadOuterXml stores the whole init element as text and moves the reader past
                    // it, so the block below examines the next node without another Read.
                    Collection.CookBook.Init = dataReader.ReadOuterXml();
                }
                {
                    // Story recipes are stored unparsed for later creation. Wants and shop items
                    // go to their own collections. Every other group becomes an object, and a
                    // person also adds its rehab location. Groups that Create has no case for,
                    // such as food and consume, produce null.
                    while ( dataReader.NodeType == XmlNodeType.Element && availableOptions.IndexOf(dataReader.Name) > -1)
                    {
						XmlReader subTree = dataReader.ReadSubtree ();
						Recipe recipe = CreateRecipe (subTree);
                        subTree.Close();

						if (recipe.Group == "story") {
							Collection.CookBook.Recipes.Add(recipe.Id, recipe);
						} 
						else if (recipe.Group == "want") {
							Want want = (Want)Create(recipe);
							Collection.AddWant(want);
						} 
                        else if (recipe.Group == "shopItem")
                        {
                            ShopItem item = (ShopItem)Create(recipe);
                            Collection.AddShopItem(item);
                        }
                        else {
							Base obj = Create(recipe);
							Collection.AddObject(obj);

							if(obj is Person)
							{
								Collection.AddObject(CreateRehab(obj as Person));
							}
						}
                    }
                }
            }

            dataReader.Close();

            if (!string.IsNullOrEmpty(campXml))
            {
                dataReader = CreateXMLReader(campXml);

                // The camp grid is fixed at 10 by 13 tiles of 32 units; the camp file supplies
                // only object positions.
                Collection.CookBook.Camp.TileWidth = 32;
                Collection.CookBook.Camp.TileHeight = 32;
                Collection.CookBook.Camp.NumOfHorizontalTiles = 10;
                Collection.CookBook.Camp.NumOfVerticalTiles = 13;
                Collection.CookBook.Camp.Id = "camp";

                // Clears slots from an earlier call so repeated calls do not accumulate them.
                Collection.CookBook.Camp.Slots.Clear();

                while (dataReader.Read())
                {

                    // Each object element whose name attribute matches a parsed Build becomes a
                    // slot; other names are ignored and take no slot number. Slot numbers count up
                    // from 0 in file order, so the third matching building gets slot 2, and both
                    // the slot and the build store it.
                    if (dataReader.NodeType == XmlNodeType.Element && dataReader.Name == "object")
                    {
                        Slot slot = new Slot();
                        slot.Id = dataReader.GetAttribute("name");
                        int slotId = Collection.CookBook.Camp.Slots.Count;

                        Base obj = null;
                        if (Collection.CookBook.Objects.TryGetValue(slot.Id, out obj))
                        {
                            Build build = (obj as Build);
                            if (build != null)
                            {
                                build.SlotId = slotId;
                                slot.SlotId = slotId;
                                slot.Owner = build;

                                float x = 0f, y = 0f, w = 0f, h = 0f;
                                float.TryParse(dataReader.GetAttribute("x"), out x);
                                float.TryParse(dataReader.GetAttribute("y"), out y);
                                float.TryParse(dataReader.GetAttribute("width"), out w);
                                float.TryParse(dataReader.GetAttribute("height"), out h);

                                slot.PosX = x;
                                // y is negated, so an object at y=64 in the file sits at PosY -64.
                                slot.PosY = -y;
                                slot.SizeX = w;
                                slot.SizeY = h;

                                List<Slot> buildings = null;

                                // create the Camp object and add the slot
                                Collection.CookBook.Camp.Slots.Add(slotId, slot);
                                // Slots are also grouped by their building's tier id. A tier's
                                // list is created on first use, and later slots with that tier are
                                // appended in file order.
                                if (!Collection.CookBook.Camp.Tiers.TryGetValue(build.Tier.Id, out buildings))
                                {
                                    buildings = new List<Slot>();
                                    Collection.CookBook.Camp.Tiers.Add(build.Tier.Id, buildings);
                                }
                                buildings.Add(slot);
                            }
                        }
                    }
                }

                dataReader.Close();
            }

            if (!string.IsNullOrEmpty(mapXml))
            {
				// The map grid is fixed at 8 by 8 tiles of 256 units.
				Collection.CookBook.Map.TileWidth = 256f;
				Collection.CookBook.Map.TileHeight = 256f;
				Collection.CookBook.Map.NumOfHorizontalTiles = 8;
				Collection.CookBook.Map.NumOfVerticalTiles = 8;
				Collection.CookBook.Map.Id = "map";
				Collection.CookBook.Map.FixedSlots.Clear();
				Collection.CookBook.Map.DynamicSlots.Clear();

				XmlDocument document = new XmlDocument();
				// With no resolver, LoadXml fetches no external DTDs or entities that the map text
				// refers to.
				document.XmlResolver = null;
				document.LoadXml (mapXml);

				// Two object groups are selected by XPath: fixedSlots, whose objects are matched
				// to explores by name, and dynamicSlots, which are open positions.
				XmlNodeList fixedSlots = document.SelectNodes ("//objectgroup[@name=\"fixedSlots\"]/object");
				XmlNodeList dynamicSlots = document.SelectNodes ("//objectgroup[@name=\"dynamicSlots\"]/object");

				// Every fixed object gets a slot numbered by its place in the list, even when no
				// Explore has that name; such slots get no owner, position or size. The name
				// attribute must be present, since a missing one makes the Attributes lookup
				// return null.
				foreach (XmlNode fixedNode in fixedSlots) {
					Slot slot = new Slot ();
					slot.Id = fixedNode.Attributes ["name"].Value;
					int previousCount = Collection.CookBook.Map.FixedSlots.Count;

					Base obj = null;
					if (Collection.CookBook.Objects.TryGetValue (slot.Id, out obj)) {
						Explore explore = (obj as Explore);
						if (explore != null) {
							explore.SlotId = previousCount;
							slot.SlotId = previousCount;
							slot.Owner = explore;

                            float mapX = 0, mapY = 0;
                            float.TryParse(fixedNode.Attributes["x"].Value, out mapX);
                            float.TryParse(fixedNode.Attributes["y"].Value, out mapY);

							slot.PosX = mapX;
							// Matched explore slots get y negated and a fixed 32 by 32 size.
							slot.PosY = -mapY;
							slot.SizeX = 32;
							slot.SizeY = 32;
						}
					}

					Collection.CookBook.Map.FixedSlots.Add (previousCount, slot);
				}

				// Dynamic slots have no owner, only a position and a 32 by 32 size, and are
				// numbered from 0 in document order.
				foreach (XmlNode dynNode in dynamicSlots) {
					Slot map = new Slot ();
					int previousCount = Collection.CookBook.Map.DynamicSlots.Count;
					map.SlotId = previousCount;

					float mapX = 0, mapY = 0;
                    float.TryParse(dynNode.Attributes["x"].Value, out mapX);
                    float.TryParse(dynNode.Attributes["y"].Value, out mapY);

					map.PosX = mapX;
					map.PosY = -mapY;

					map.SizeX = 32;
					map.SizeY = 32;

					Collection.CookBook.Map.DynamicSlots.Add (previousCount, map);
				}
            }

            // Seeds GameData.WantAmounts from the newly created wants, since nothing has been
            // loaded yet.
            SaveWantsToGameData(Collection.GameData);
            Collection.IsCreatingCookbok = false;
        }

        #region ApplyAddendum
        /// <summary>
        /// Merges an addendum from CreateAddendum into cookbook. Version fields and VersionOverride
        /// are taken from the addendum unconditionally. Objects and shop items are replaced only
        /// when their key already exists, so ids that appear only in the addendum are dropped.
        /// After objects are swapped, ReReferenceData points cross references at the new instances.
        /// Finally, when the steam engine override is off, its story want is removed from the
        /// explore_clearing trigger.
        /// </summary>
        public void ApplyAddendum(CookBook addendum, CookBook cookbook)
        {
            if (addendum == null)
                return;

            if (cookbook == null)
                return;

            cookbook.Tag = addendum.Tag;
            cookbook.Revision = addendum.Revision;
            cookbook.Version = addendum.Version;

            cookbook.VersionOverride = addendum.VersionOverride;

            if (addendum.Objects != null)
            {
                foreach (var pair in addendum.Objects)
                {
                    Base objectInCookbook = null;
                    if (cookbook.Objects.TryGetValue(pair.Key, out objectInCookbook))
                    {
                        // A replacement forage whose item is missing inherits the item from the
                        // forage it replaces, so the addendum may leave it out.
                        if (objectInCookbook as Forage != null)
                        {
                            Forage f = pair.Value as Forage;
                            if (f.ItemAmount.Item == null)
                            {
                                f.ItemAmount.Item = (objectInCookbook as Forage).ItemAmount.Item;
                            }
                        }
                        // Remove then Add replaces the entry under the same key.
                        cookbook.Objects.Remove(pair.Key);
                        cookbook.Objects.Add(pair.Key, pair.Value);

                        List<Base> group = null;
                        // The group list is found through the old object's Group, so the new
                        // instance takes the old one's place in that list.
                        if (cookbook.Groups.TryGetValue(objectInCookbook.Group, out group))
                        {
                            group.Remove(objectInCookbook);
                            group.Add(pair.Value);
                        }
                    }
                }
            }

            // Passing the same dictionary as both source and target makes every item reference
            // resolve to the instances now in cookbook.Objects, including the replaced ones.
            Collection.Factory.ReReferenceData(cookbook.Objects, cookbook.Objects);

            if (addendum.ShopItems != null)
            {
                foreach (var pair in addendum.ShopItems)
                {
                    ShopItem itemInCookbook = null;
                    if (cookbook.ShopItems.TryGetValue(pair.Key, out itemInCookbook))
                    {
                        cookbook.ShopItems.Remove(pair.Key);
                        cookbook.ShopItems.Add(pair.Key, pair.Value);
                    }
                }
            }

			Log.log (this, cookbook.VersionOverride != null);

            if (cookbook.VersionOverride != null)
            {
				Log.log(this, "use steam engine: {0}", new object[] { cookbook.VersionOverride.UseSteamEngine });
                if (!cookbook.VersionOverride.UseSteamEngine)
                {
					Log.log(this, "disable steam engine");
                    List<int> explore_wants;

                    // Searches the explore_clearing trigger list from the end and removes one
                    // entry for the want create_story_steam_engine; List.Remove drops the first
                    // occurrence of that id value, then the loop stops.
                    if (cookbook.Triggers.TryGetValue("explore_clearing", out explore_wants))
                    {
                        for (int i = explore_wants.Count - 1; i >= 0; i--)
                        {
                            int wantId = explore_wants[i];
                            Want want;
                            if (cookbook.Wants.TryGetValue(wantId, out want))
                            {
                                Log.log(this, want.Id);
                                if (want.Id == "create_story_steam_engine")
                                {
                                    Log.log(this, "removed steam engine story");
                                    explore_wants.Remove(wantId);
                                    break;
                                }
                            }
                        }
                    }
                }

				Log.log(this, "use half rush cost: {0}", new object[] { cookbook.VersionOverride.UseHalfRushCost });
            }
        }
        #endregion

        /// <summary>
        /// Starts a new game from the cookbook. The new GameData first shares the cookbook
        /// dictionaries. Gain.Parse applies the init block while Gain.IsNew is false, and IsNew is
        /// set back to true afterward. The tutorial starts at index 0 and the clock is taken from
        /// the new world state. The game data is then replaced by the result of DeepClone, and
        /// Localize fills texts on that result.
        /// </summary>
        public void CreateGameData ()
		{
			Collection.IsNewGame = true;

			Collection.GameData = new GameData ();
			Collection.GameData.Objects = Collection.CookBook.Objects;
			Collection.GameData.Groups = Collection.CookBook.Groups;

			Collection.GameData.CookBookVersion.Version = Collection.CookBook.Version;
			Collection.GameData.CookBookVersion.Revision = Collection.CookBook.Revision; 
			Collection.GameData.CookBookVersion.Tag = Collection.CookBook.Tag; 

            Gain.IsNew = false;
            Gain.Parse (Collection.CookBook.Init);
            Gain.IsNew = true;

			Collection.GameData.Tutorial.Enabled = true;
			Collection.GameData.Tutorial.Index = 0;

			Hourglass.Offset = Collection.GameData.World.TimeOffset;
			Hourglass.Start = Collection.GameData.World.GameStart;
			Collection.GameData = Collection.SaveLoad.DeepClone<GameData> (Collection.GameData);

			Localize (Collection.GameData);
		}

		/// <summary>
		/// Moves want progress from older save layouts into the current WantAmounts form. A legacy
		/// GameData.Wants dictionary keyed by Want objects has its amounts copied onto matching
		/// cookbook wants. When WantAmounts has entries, every cookbook want whose Version is above
		/// the save's cookbook version is reset to its cookbook amount. With a save at version 45,
		/// a want at version 50 is reset while one at 40 keeps its saved amount. Amounts are then
		/// loaded, checked and saved back, and the legacy fields are set to null.
		/// </summary>
		private void TransformWants()
		{
			Log.log (this, "UPGRADE: Transform Wants");
			if (Collection.GameData.Wants != null && Collection.GameData.Wants.Count > 0) 
			{			
				Log.log (this, "FIX: Transforming old wants to new");

				foreach (var pair in Collection.GameData.Wants) {
					// find the old wants
					if (pair.Key == null) {
						continue;
					}

					Want want = pair.Key;
					Want cbWant = Collection.GetWant(want.Id);
					if(cbWant != null)
					{
						cbWant.Amount.RawCurrent = want.Amount.Current;
						cbWant.Amount.Unlimited = want.Amount.Unlimited;
					}
				}
			}

			if (Collection.GameData.WantAmounts != null && Collection.GameData.WantAmounts.Count > 0) 
			{			
				Log.log (this, "Fixing wants!");
				Log.log (this, "game version: {0}", Collection.GameData.CookBookVersion.Version);
				Log.log (this, "FIX: Trying to fix wants");
				foreach (var pair in Collection.CookBook.Wants) {
					if (pair.Value == null) {
						Log.log (this, "ignore");
						continue;
					}

					Want cookbookWant = pair.Value;
					Log.log (this, "want: {2}, want version: {1},  game data version: {0}", Collection.GameData.CookBookVersion.Version, cookbookWant.Version, cookbookWant.Id);
					if (cookbookWant.Version > Collection.GameData.CookBookVersion.Version) 
					{
						Amount amount = new Amount ();
						amount.Max = cookbookWant.Amount.Current;
						amount.RawCurrent = cookbookWant.Amount.Current;
						amount.Unlimited = cookbookWant.Amount.Unlimited;
						Log.log (this, "FIX: Adding want: {2}, current :{0} , unlimited:{1}", amount.Current, amount.Unlimited, cookbookWant.Id);
						// these wants are the new ones
						if (!Collection.GameData.WantAmounts.ContainsKey (cookbookWant.Id)) {
							Collection.GameData.WantAmounts.Add (cookbookWant.Id, amount);
						} else {
							Collection.GameData.WantAmounts [cookbookWant.Id] = amount;
						}
					}
				}		

				// We need to propagate back the wants from the json to the cookbook in case it changed
				LoadWantsToCookbook (Collection.GameData);
				// ValidateWants reads the amounts just loaded into the cookbook, so
				// LoadWantsToCookbook must come first; generated wants are registered after it,
				// then cleaned up.
				ValidateWants ();
				RegisterGeneratedWants ();
				Commands.CleanUpWants ();
			}

			// Runs even when both legacy and current want data are empty, so the save always ends
			// with WantAmounts matching the cookbook wants.
			SaveWantsToGameData (Collection.GameData);

			Collection.GameData.Wants = null;
			Collection.GameData.Triggers = null;
			Collection.GameData.Recipes = null;
		}

		/// <summary>
		/// Brings each saved object up to the current object model. Keys are copied into a list and
		/// walked backward because objects are removed from Collection during the loop. Per object
		/// it drops stories of full builds and forages, rebinds slots, and deletes kinds that no
		/// longer belong among objects. It removes generated medicine and pill builds, cleans up
		/// non-generated objects missing from the cookbook, moves legacy friend explores onto map
		/// slots, converts generated plain Explores, and removes consume objects tied to food,
		/// buffs and tools. Finally the saved world map and camp are cleared.
		/// </summary>
		private void TransformObjects()
		{
			Log.log (this, "UPGRADE: Transform objects");
			List<string> keys = Collection.GameData.Objects.Keys.ToList ();

			for(int i = keys.Count - 1; i >= 0; i--)
			{
				string key = keys[i];
				Base obj = Collection.GetObject(key);
				if(obj == null)
				{
					continue;
				}

				// check if the object has active stories and if its full remove the stories
				Location loc = obj as Location;
				if(loc != null && loc.Stories != null && loc.Stories.Count > 0)
				{
					if(loc is Build || loc is Forage)
					{
						if(loc.Amount != null && loc.Amount.IsFull())
						{
							// Stories are removed from the end of the list so removals do not
							// shift the entries still to be visited.
							for (int storyIndex = loc.Stories.Count - 1; storyIndex >= 0; storyIndex--) {
								Story story = loc.Stories [storyIndex];
								loc.RemoveStory (story);
							}
						}
					}
				}

				// Reattaches the object to the slot it names as its owner, so the slot side of the
				// link is set again.
				if(obj is IBindable)
				{
					IBindable bind = obj as IBindable;
					Slot slot = bind.GetSlotByOwnerId ();
					slot.SetOwner (bind);
				}

				if(obj is Want)
				{
					Collection.RemoveObject(obj);
					continue;
				}

				if(obj is Recipe)
				{
					Collection.RemoveObject(obj);
					continue;
				}

				if(obj is Story)
				{
					Collection.RemoveObject(obj);
					continue;
				}

                if(obj is ShopItem)
                {
                    Collection.RemoveObject(obj);
                    continue;
                }
				// remove generated medicine orders
				if(obj is Build && !string.IsNullOrEmpty(obj.Generated))
				{
					// Generated builds whose Generated value equals the Medicine or Pill heal type
					// name have their work cancelled if busy and are removed.
					if(obj.Generated == BuffHelper.HealType.Medicine.ToString() && obj is Build)
					{
						Build build = obj as Build;
						if(build.IsBusyWorking())
						{
							Work.Cancel(build.Assignment);
						}
						Collection.RemoveObject(obj);
						continue;
					}

					if(obj.Generated == BuffHelper.HealType.Pill.ToString() && obj is Build)
					{
						Build build = obj as Build;
						if(build.IsBusyWorking())
						{
							Work.Cancel(build.Assignment);
						}
						Collection.RemoveObject(obj);
						continue;
					}
				}

				// clean up objects that are no longer part of the cookbook
				if(obj != null && string.IsNullOrEmpty(obj.Generated) && Collection.CookBook.Objects != null && !string.IsNullOrEmpty(key) && !Collection.CookBook.Objects.ContainsKey(key))
				{
					// Only non-generated objects are checked against the cookbook, because
					// generated ones never have a cookbook key.
					Collection.CleanupObject(obj);
					continue;
				}

				// Exact type test: only FriendExplore itself matches. A friend explore with no
				// slot but a legacy slot is given a random free map slot found around the legacy
				// slot, with 150 passed as the search range. When none is free it stays without a
				// slot, and the legacy links are cleared either way.
				if(obj.GetType() == typeof(FriendExplore))
				{
					FriendExplore fe = obj as FriendExplore;
					if(!fe.HasSlot() && fe._LegacySlot != null)
					{
						List<Slot> freeSlots = SlotExtension.GetFreeSlotsAroundTarget(Collection.CookBook.Map, fe._LegacySlot, 150f);
						if(freeSlots.Count > 0)
						{
							int itemID = UnityEngine.Random.Range(0, freeSlots.Count);
							Slot someFreeSlot = freeSlots[itemID];
							someFreeSlot.SetOwner(fe);
						}
						fe._LegacySlot._LegacyExplore = null;
						fe._LegacySlot = null;
					}
				}

				// Only generated objects whose exact type is Explore are converted. The new
				// FriendExplore takes over the old one's assignment and stories, pointing them at
				// itself, and copies the remaining fields. Its SlotId is set to -1 when the save
				// still has a world map.
				if(obj is Explore && !string.IsNullOrEmpty(obj.Generated) && obj.GetType() == typeof(Explore))
				{
					Explore oldFriend = obj as Explore;
					FriendExplore newFriend = new FriendExplore();
					newFriend.Id = oldFriend.Id;
					newFriend.Group = "explore";
					newFriend.Discover = oldFriend.Discover;
					newFriend.Search = oldFriend.Search;
					newFriend.Amount = oldFriend.Amount;
					if(oldFriend.Assignment != null)
					{
						oldFriend.Assignment.Location = newFriend;
						newFriend.Assignment = oldFriend.Assignment;
					}

					if(oldFriend.Stories != null && oldFriend.Stories.Count > 0)
					{
						foreach(Story story in oldFriend.Stories)
						{
							story.Location = newFriend;
						}
						newFriend.Stories = oldFriend.Stories;
					}

					newFriend.Cost = oldFriend.Cost;
					newFriend.DescriptionInfo = oldFriend.DescriptionInfo;
					newFriend.IconInfo = oldFriend.IconInfo;
					newFriend.CreationTime = oldFriend.CreationTime;
					newFriend.Generated = "friend";
					newFriend.IsNew = oldFriend.IsNew;
					newFriend.Lock = oldFriend.Lock;
					newFriend.Memory = oldFriend.Memory;
					newFriend.UseCount = oldFriend.UseCount;

					if(Collection.GameData.World.Map != null)
					{
						newFriend.SlotId = -1;
					}

					Collection.RemoveObject(oldFriend);
					Collection.AddObject(newFriend);
				}// remove the link between the consumes that belong to the buffs and tools
				else if(obj is Food || obj is Buff || obj is Tool)
				{
					// Related consume objects are found by the id "consume_" plus the object's id,
					// so tool_a maps to consume_tool_a.
					Consume consume = Collection.GetObject<Consume>("consume_"+obj.Id);
					if(consume != null)
					{
						Collection.RemoveObject(consume);
					}
				}
			}

			Collection.GameData.World.Map = null;
			Collection.GameData.World.Camp = null;
		}

		/// <summary>
		/// Adds every cookbook object missing from the save, so content added in a newer cookbook
		/// appears in an older game. It then handles legacy garden data. When no new garden save
		/// exists, the legacy level id is written into a new garden save; when one exists, the
		/// legacy data is dropped. In both branches _LegacyGardenData ends null.
		/// </summary>
		private void UpdateContent()
		{
			Log.log (this, "UPGRADE: Update Content");
			List<string> keys = Collection.CookBook.Objects.Keys.ToList ();
			foreach(string key in keys)
			{
				if(!Collection.GameData.Objects.ContainsKey(key))
				{
					Base obj = null;
					if(Collection.CookBook.Objects.TryGetValue(key, out obj))
					{
						Collection.AddObject(obj);
						Log.log(this, "adding new object to the game: {0}", obj.Id);
					}
				}
			}

			string data = Collection.LoadGardenData ("garden");
			if (Collection.GameData._LegacyGardenData != null && string.IsNullOrEmpty (data)) {
				TinkerIsland.Game.Garden.GardenSaveGame save = new TinkerIsland.Game.Garden.GardenSaveGame ();
				save.levelId = Collection.GameData._LegacyGardenData.LevelId;
				Collection.SaveGardenData ("garden", save.ToJson ());
				Collection.GameData._LegacyGardenData = null;
				Log.log (this, "converting old garden data to new one");
			} else if (Collection.GameData._LegacyGardenData != null && !string.IsNullOrEmpty (data)) {
				Collection.GameData._LegacyGardenData = null;
				Log.log (this, "we safely removed legacy garden data");
			}
		}

		private void CancelTutorialOnUpgrade()
		{
			Log.log (this, "UPGRADE: Cancel Tutorial");
			// Only loaded games lose the tutorial: it is disabled, its index is set to 1000 and
			// any running tutorial is cancelled. New games keep the tutorial state set by
			// CreateGameData.
			if (!Collection.IsNewGame) {
				Collection.GameData.Tutorial.Enabled = false;
				Collection.GameData.Tutorial.Index = 1000;
				Game.Tutorial.Cancel ();
				Log.log (this, "canceling tutorial");
			}

		}
		
		/// <summary>
		/// Sets world feature flags that a save may lack, based on explore progress; flags are only
		/// switched on here, never off. A flag turns on when the named explore's discover is full,
		/// or when discovery has started and the amount progress meets a threshold: 0.1 for parts,
		/// 0.7 for package, 0.8 for heal and 0.3 for pearls. The buyer pack instead needs the ridge
		/// amount full. Missing explores leave flags unchanged. The garden check creates the garden
		/// unlock story when meadow discovery is full.
		/// </summary>
		private void UnlockMissingWorldStates()
		{
			// Unlock new buyer
			if (!Collection.GameData.World.UseNewBuyerPack) {
				Explore ridge = Collection.GetObject<Explore> ("explore_ridge");
				if (ridge != null) {
					if (ridge.Discover.Amount.IsFull () || (!ridge.Discover.Amount.IsEmpty () && ridge.Amount.IsFull ())) {
						Collection.GameData.World.UseNewBuyerPack = true;
						Log.log (this, "FIX: Unlocking new buyer pack");
					}
				}
			}

			// Unlock Parts
			if (!Collection.GameData.World.UseParts) {
				Explore explore_meadow = Collection.GetObject<Explore> ("explore_meadow");
				if (explore_meadow != null) {
					if (explore_meadow.Discover.Amount.IsFull () || (!explore_meadow.Discover.Amount.IsEmpty () && explore_meadow.Amount.Progress() >= 0.1f )) {
						Collection.GameData.World.UseParts = true;
						Log.log (this, "FIX: Unlocking parts");
					}
				}
			}

			// Unlock Package
			if (!Collection.GameData.World.UsePackage) {
				Explore ridge = Collection.GetObject<Explore> ("explore_ridge");
				if (ridge != null) {
					if (ridge.Discover.Amount.IsFull () || (!ridge.Discover.Amount.IsEmpty () && ridge.Amount.Progress() >= 0.7f )) {
						Collection.GameData.World.UsePackage = true;
						Log.log (this, "FIX: Unlocking package");
					}
				}
			}

			// Unlock Heal
			if (!Collection.GameData.World.UseHeal) {
				Explore palms = Collection.GetObject<Explore> ("explore_palms");
				if (palms != null) {
					if (palms.Discover.Amount.IsFull () || (!palms.Discover.Amount.IsEmpty () && palms.Amount.Progress() >= 0.8f )) {
						Collection.GameData.World.UseHeal = true;
						Log.log (this, "FIX: Unlocking heal");
					}
				}
			}

			// Unlock Pearls
			if (!Collection.GameData.World.UsePearls) {
				Explore cavern = Collection.GetObject<Explore> ("explore_cavern");
				if (cavern != null) {
					if (cavern.Discover.Amount.IsFull () || (!cavern.Discover.Amount.IsEmpty () && cavern.Amount.Progress () >= 0.3f)) {
						Collection.GameData.World.UsePearls = true;
						Log.log (this, "FIX: Unlocking pearls");
					}
				}
			}

			// Unlock Garden
			if (!Collection.GameData.World.UseGarden) {
				Explore meadow = Collection.GetObject<Explore> ("explore_meadow");
				if (meadow != null && meadow.Discover.Amount.IsFull()) {
					Commands.CreateStory("story_tinker_garden_unlock", meadow);
					Log.log (this, "Fix: Creating story garden");
				}
			}
		}

		/// <summary>
		/// Refreshes objects in target from reference objects in update and points item references
		/// at target's own instances. Upgrade passes the cookbook as update and the game data as
		/// target; ApplyAddendum passes the cookbook for both. Sealed explores and builds take
		/// durations, costs and similar fields from their reference, labors take type and level,
		/// and tools take layout. Every cost, part, forage item, equipment item and labor modifier
		/// item is swapped for the target instance with the same id.
		/// </summary>
		private void ReReferenceData(Dictionary<string, Base> update, Dictionary<string, Base> target)
		{
			List<Base> allObjects = target.Values.ToList ();
			// Walks a snapshot of the values backward; the list itself is not changed during the
			// loop.
			for (int i = allObjects.Count - 1; i >= 0; i--) {
				Base obj = allObjects [i];
				Location location = obj as Location;
				// Work.Verify runs on every location with an assignment before any other refresh
				// of that object.
				if (location != null) {
					if (location.Assignment != null) {
						Work.Verify (location.Assignment);
					}
				}

				Explore explore = obj as Explore;
				if (explore != null) {
					// reset discover and search if they are lock sealed
					if (explore.IsSealed () || explore.Discover.IsSealed()) {
						Base baseClass = null;
						update.TryGetValue(explore.Id, out baseClass);
						if (baseClass != null) {
							Explore refObject = baseClass as Explore;
							if (refObject != null) {
								if (refObject.Discover != null) {
									explore.Discover.Duration = refObject.Discover.Duration;
									if (explore.Discover.Amount.IsEmpty ()) {
										explore.Discover.Cost = refObject.Discover.Cost;
									}
								} else {
									explore.Discover = null;
								}

								if (explore.Search.IsSealed ()) {
									if (refObject.Search != null) {
										explore.Search.Duration = refObject.Search.Duration;
										explore.Search.Cost = refObject.Search.Cost;
									} else {
										explore.Search = null;
									}
								}
							}
						}
					}

					if (explore.Search != null) {
						if (explore.Search.Cost != null) {
							explore.Search.Cost.ForEach (cost => {
								cost.Item = ReReferenceItem (target, cost.Item);
							});
						}

						if (explore.Search.Parts != null) {
							explore.Search.Parts.ForEach (cost => {
								cost.Item = ReReferenceItem (target, cost.Item);
							});
						}
					}

					if (explore.Discover != null && explore.Discover.Cost != null) {
						explore.Discover.Cost.ForEach(cost => {
							cost.Item = ReReferenceItem(target, cost.Item);
						});
					}

					// The explore mirrors its Discover's Amount and Duration, the same link
					// CreateExplore sets up.
					if (explore.Discover != null) {
						explore.Amount = explore.Discover.Amount;
						explore.Duration = explore.Discover.Duration;
					}

					// update locations pointers to new ones so we can easily call upon the location variables.
					if (explore.IsDiscover ()) {
						if (explore.Discover.Amount.IsEmpty ()) {
							explore.Cost = explore.Discover.Cost;
						}
					} else if (explore.IsSearch ()){
						if (explore.Search.Amount.IsEmpty ()) {
							explore.Cost = explore.Search.Cost;
						}
					}
				}

				// Sealed builds take their tier, amount, cost, parts and duration instances from
				// the reference object.
				Build build = obj as Build;
				if (build != null) {
					if (build.IsSealed ()) {
						Base baseClass = null;
						update.TryGetValue(build.Id, out baseClass);
						Build refObject = baseClass as Build;
						if (refObject != null) {
							build.Tier = refObject.Tier;
							build.Amount = refObject.Amount;
							build.Cost = refObject.Cost;
							build.Parts = refObject.Parts;
							build.Duration = refObject.Duration;
						}
					}

					// Essence costs are swapped for a random resource at half the amount, rounded
					// down; a cost of 25 essence becomes 12 of a random resource.
					if (build.Cost != null) {
						build.Cost.ForEach (cost => {
							cost.Item = ReReferenceItem (target, cost.Item);
							if (cost.Item.Id == "resource_essence") {
								cost.Item = BuffHelper.GetRandomResource();
								// half the cost if its an essence
								cost.RawCurrent = Mathf.Floor(cost.RawCurrent / 2);
							}
						});
					}

					if (build.Parts != null) {
						build.Parts.ForEach (cost => {
							cost.Item = ReReferenceItem (target, cost.Item);
						});
					}
				}

				Labor labor = obj as Labor;
				if (labor != null) {
					Base baseClass = null;
					Labor refObject = null;
					if (update.TryGetValue(labor.Id, out baseClass)) {
						refObject = baseClass as Labor;
						if (refObject != null) {
							labor.Type = refObject.Type;
							labor.Level = refObject.Level;
							// Only a production labor (LaborType.Forest) keeps its item modifier;
							// the other kinds drop theirs.
							if (labor.Type != LaborType.Forest) {
								labor.ItemModifier = null;
							}
						}
					}

					// Runs whether or not the labor had a reference, so every remaining modifier
					// points at the target's item instance.
					if (labor.ItemModifier != null) {
						labor.ItemModifier.Item = ReReferenceItem (target, labor.ItemModifier.Item);
					}
				}

				Forage forage = obj as Forage;
				if (forage != null) {
					Base baseClass = null;
					update.TryGetValue(forage.Id, out baseClass);
					Forage refObject = baseClass as Forage;

					// A forage with no item takes the reference forage's item, resolved to the
					// target's instance.
					if (forage.ItemAmount != null) {
						if (forage.ItemAmount.Item != null) {
							forage.ItemAmount.Item = ReReferenceItem (target, forage.ItemAmount.Item);
						} else {
							forage.ItemAmount.Item = ReReferenceItem (target, refObject.ItemAmount.Item);
						}
					}
				}

				Person person = obj as Person;
				if (person != null) {
					// Equipment entries with an empty id are left as they are.
					if (person.Equipment != null) {
						if (person.Equipment.Hat != null && !string.IsNullOrEmpty(person.Equipment.Hat.Id)) {
							person.Equipment.Hat = (Data.Hat)ReReferenceItem (target, person.Equipment.Hat);
						}
						if (person.Equipment.Tool != null && !string.IsNullOrEmpty(person.Equipment.Tool.Id)) {
							person.Equipment.Tool = (Data.Tool)ReReferenceItem (target, person.Equipment.Tool);
						}
					}

				}

				Tool tool = obj as Tool;
				if (tool != null) {
					Base baseClass = null;
					if (update.TryGetValue(tool.Id, out baseClass)) {
						Tool refObject = baseClass as Tool;
						if (refObject != null) {
							tool.Layout = refObject.Layout;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlocks explores that should already be open in an older save because the explore before
		/// them is finished. Garden opens when ruins discovery is full and garden discovery is
		/// still locked, and reef follows bramble the same way. Hideout and shallows open together
		/// on the refuge check. Each unlock opens both the discover lock and the location itself.
		/// </summary>
		private void UnlockMissingContent()
		{
			Log.log (this, "UPGRADE: Unlock Missing Content");
			Explore ruins = Collection.GetObject<Explore> ("explore_ruins");
			Explore garden = Collection.GetObject<Explore> ("explore_garden");
			if (ruins != null && garden != null && garden.Discover.IsLocked () && ruins.Discover.Amount.IsFull ()) {
				LockExtension.Unlock (garden.Discover);
				LocationExtension.Unlock (garden);
				Log.log (this, "FIX: Unlocking explore_garden");
			}

			Explore bramble = Collection.GetObject<Explore> ("explore_bramble");
			Explore reef = Collection.GetObject<Explore> ("explore_reef");
			if (bramble != null && reef != null && reef.Discover.IsLocked () && bramble.Discover.Amount.IsFull ()) {
				LockExtension.Unlock (reef.Discover);
				LocationExtension.Unlock (reef);
				Log.log (this, "FIX: Unlocking explore_reef");
			}

			Explore refuge = Collection.GetObject<Explore> ("explore_refuge");
			Explore hideout = Collection.GetObject<Explore> ("explore_hideout");
			Explore shallows = Collection.GetObject<Explore> ("explore_shallows");
			if (refuge != null && hideout != null && shallows != null && refuge.Discover.IsLocked () && refuge.Discover.Amount.IsFull ()) {
				LockExtension.Unlock (hideout.Discover);
				LocationExtension.Unlock (hideout);
				LockExtension.Unlock (shallows.Discover);
				LocationExtension.Unlock (shallows);
				Log.log (this, "FIX: Unlocking explore_hideout");
				Log.log (this, "FIX: Unlocking explore_shallows");
			}
		}

		/// <summary>
		/// Applies the effects of completed special buildings to every explore or build, always
		/// starting from the cookbook value, so running it again gives the same result. Lighthouse
		/// scales explore discover and search countdowns by 0.85, so 100 minutes becomes 85.
		/// Reactor scales build durations by 0.8, so 50 minutes becomes 40. Pyramid sets each build
		/// cost's Max to 0.9 of the cookbook Max.
		/// </summary>
		private void FixSpecialBuildingBuffs()
		{
			Log.log (this, "UPGRADE: Fixing Special Buildings Buffs");

			// lighthouse shortens all explore durations
			Build lighthouse = Collection.GetObject<Build> ("build_lighthouse");
			if (lighthouse != null && lighthouse.Amount.IsFull ()) {
				DurationModifier modifier = new DurationModifier ();
				modifier.PercentMax = -0.15f;
				List<Explore> explores = Collection.GetGroup<Explore> ("explore");
				for (int i = 0; i < explores.Count; i++) {
					Explore explore = explores [i];
					if (explore == null) {
						continue;
					}

					Base baseClass = null;
					if (Collection.CookBook.Objects.TryGetValue (explore.Id, out baseClass)) {
						Explore refObject = baseClass as Explore;
						TimeSpan countdown = TimeSpan.Zero;
						if (explore.Discover != null && explore.Discover.Duration != null) {
							// Reads the countdown from the cookbook object, scales its ticks and
							// writes the result on the saved object; the cast truncates to whole
							// ticks.
							countdown = TimeSpan.FromTicks ((long)(refObject.Discover.Duration.Countdown ().Ticks * (1f + modifier.PercentMax)));
							explore.Discover.Duration.Countdown (countdown);
						}
						if (explore.Search != null && explore.Search.Duration != null) {
							countdown = TimeSpan.FromTicks ((long)(refObject.Search.Duration.Countdown ().Ticks * (1f + modifier.PercentMax)));
							explore.Search.Duration.Countdown (countdown);
						}
					}
				}
				Log.log (this, "FIX: Fixing lighthouse");
			}

			// reactor shortens all build durations
			Build reactor = Collection.GetObject<Build> ("build_reactor");
			if (reactor != null && reactor.Amount.IsFull ()) {
				DurationModifier modifier = new DurationModifier ();
				modifier.PercentMax = -0.2f;
				List<Build> builds = Collection.GetGroup<Build> ("build");
				for (int i = 0; i < builds.Count; i++) {
					Build build = builds [i];
					if (build == null) {
						continue;
					}

					Base baseClass = null;
					if (Collection.CookBook.Objects.TryGetValue (build.Id, out baseClass)) {
						Build refObject = baseClass as Build;
						TimeSpan countdown = TimeSpan.FromTicks ((long)(refObject.Duration.Countdown ().Ticks * (1f + modifier.PercentMax)));
						build.Duration.Countdown (countdown);
					}
				}
				Log.log (this, "FIX: Fixing reactor");
			}

			// pyramid lowers all build costs
			Build pyramid = Collection.GetObject<Build> ("build_pyramid");
			if (pyramid != null && pyramid.Amount.IsFull ()) {
				List<Build> builds = Collection.GetGroup<Build> ("build");
				for (int i = 0; i < builds.Count; i++) {
					Build build = builds [i];
					if (build == null) {
						continue;
					}

					Base baseClass = null;
					if (Collection.CookBook.Objects.TryGetValue (build.Id, out baseClass)) {
						Build refObject = baseClass as Build;
						if (build.Cost == null || refObject.Cost == null) {
							continue;
						}

						// Costs are matched by position, so builds whose cost list length differs
						// from the cookbook's are left unchanged.
						if (build.Cost.Count == refObject.Cost.Count) {
							for (int costIndex = 0; costIndex < build.Cost.Count; costIndex++) {
								build.Cost [costIndex].Max = refObject.Cost [costIndex].Max * 0.9f;
							}
						}
					}
				}
				Log.log (this, "FIX: Fixing pyramid");
			}
		}

		/// <summary>
		/// Brings saved people in line with current rules and cookbook stats. Mechs that still
		/// compute a zero max skill are locked, people on invalid work are removed from it, and
		/// healing people are unlocked. Energy Max is raised to at least 10, and locked, non-sealed
		/// humans whose energy ratio lies strictly between 0.84 and 0.87 are unlocked.
		/// Non-generated people with a cookbook entry then get energy and skills raised to the
		/// cookbook value plus the upgrades found. After the loop, specific characters' skills and
		/// locks are adjusted by id.
		/// </summary>
		private void FixPeople()
		{
			Log.log (this, "UPGRADE: Fix People");
			Dictionary<SkillType, SkillModifier> skillUpgrades = Collection.FindSkillUpgrades ();
			List<Person> people = Collection.GetGroup<Person> ("person");
			EnergyModifier energyUpgrade = Collection.FindEnergyUpgrades ();

			foreach (Person person in people) {
				if (person is Mech && !person.IsLocked ()) {
					Mech mech = person as Mech;
					mech.Calculate ();
					if (Mathf.Approximately (person.MaxSkill (), 0f)) {
						PersonExtension.Lock (person);
						Log.log (this, "FIX: Locking the {0}", mech.Id);
					}
				}

				if (person.IsBusy () && !Work.Verify (person)) {
					Work.Remove (person.Assignment.Location, person);
					Log.log (this, "FIX: removing {0} from work", person.Id);
				}

				if (person.IsHealing ()) {
					LockExtension.Unlock (person);
					Log.log (this, "FIX: unlocking {0} if in rehab", person.Id);
				}

				if (person.Energy.Max < 10f) {
					person.Energy.Max = 10f;
				}

				if (!person.IsSealed () && person.IsLocked ()) {
					// Ratio of current to max energy, with 0 used when current is about zero.
					float health = Mathf.Approximately (person.Energy.Current, 0f) ? 0f : person.Energy.Current / person.Energy.Max;
					if (!(person is Mech) && 0.84f < health && health < 0.87f) {
						LockExtension.Unlock (person);
						Log.log (this, "FIX: unlock {0} if it has more than 0 health", person.Id);
					}
				}

				if (!string.IsNullOrEmpty (person.Generated)) {
					continue;
				}

				if (person.IsBusy () && !Work.Verify (person)) {
					Work.Cancel (person.Assignment);
				}

				Base baseClass = null;
				if (string.IsNullOrEmpty (person.Id)) {
					continue;
				}

				Collection.CookBook.Objects.TryGetValue (person.Id, out baseClass);
				Person refPerson = baseClass as Person;
				if (refPerson == null) {
					continue;
				}

				// Raises energy Max to the cookbook Max plus the energy upgrade and keeps the fill
				// ratio: with Progress() 0.5 and a new Max of 70, RawCurrent becomes 35. Energy is
				// never lowered here.
				if (person.Energy.Max < refPerson.Energy.Max + energyUpgrade.Max) {
					float progress = person.Energy.Progress ();
					person.Energy.Max = refPerson.Energy.Max + energyUpgrade.Max;
					person.Energy.RawCurrent = person.Energy.Max * progress;
				}

				foreach (Skill skill in person.Skills) {
					Skill refSkill = refPerson.FindSkill (skill.Type);
					SkillModifier upgrade = null;
					// A skill is skipped when no upgrade exists for its type, or the cookbook
					// skill is missing or has a max of about zero.
					if (!skillUpgrades.TryGetValue (skill.Type, out upgrade) || refSkill == null || Mathf.Approximately (refSkill.Max, 0f)) {
						continue;
					}

					if (skill.Max < refSkill.Max + upgrade.Max) {
						skill.Max = refSkill.Max + upgrade.Max;
					}

					// take the equipment bonus out of the current skill
					float current = skill.RawCurrent;
					if (person.Equipment != null) {
						if (person.Equipment.CanEquipTool && person.Equipment.Tool != null) {
							foreach (SkillModifier modifier in person.Equipment.Tool.SkillModifiers) {
								if (modifier.Type == skill.Type && !Mathf.Approximately (refSkill.Max, 0f)) {
									current += BaseExtension.Remove (modifier).current;
								}
							}
						}
						if (person.Equipment.CanEquipHat && person.Equipment.Hat != null) {
							foreach (SkillModifier modifier in person.Equipment.Hat.SkillModifiers) {
								if (modifier.Type == skill.Type && !Mathf.Approximately (refSkill.Max, 0f)) {
									current += BaseExtension.Remove (modifier).current;
								}
							}
						}
					}

					if (current < refSkill.Current + upgrade.Current) {
						current = refSkill.Current + upgrade.Current;
						// put the equipment bonus back on top
						if (person.Equipment != null) {
							if (person.Equipment.CanEquipTool && person.Equipment.Tool != null) {
								foreach (SkillModifier modifier in person.Equipment.Tool.SkillModifiers) {
									if (modifier.Type == skill.Type && !Mathf.Approximately (refSkill.Max, 0f)) {
										current += BaseExtension.Add ((Modifier)modifier).current;
									}
								}
							}
							if (person.Equipment.CanEquipHat && person.Equipment.Hat != null) {
								foreach (SkillModifier modifier in person.Equipment.Hat.SkillModifiers) {
									if (modifier.Type == skill.Type && !Mathf.Approximately (refSkill.Max, 0f)) {
										current += BaseExtension.Add ((Modifier)modifier).current;
									}
								}
							}
						}
						skill.RawCurrent = current;
					}
				}
			}

			Person willy = Collection.GetObject<Person> ("person_willy");
			Skill cookSkill = willy.FindSkill (SkillType.FORAGE);
			float maxSkill = cookSkill.Max;

			Skill buildSkill = willy.FindSkill (SkillType.BUILD);
			// When this skill's current is 19000 or more, its Max is set to the forage skill's Max
			// and a fixed amount is subtracted from RawCurrent.
			if (buildSkill.Current >= 19000f) {
				buildSkill.Max = maxSkill;
				buildSkill.RawCurrent -= 19994f;
			}

			Skill craftSkill = willy.FindSkill (SkillType.FIGHT);
			if (craftSkill.Current >= 19000f) {
				craftSkill.Max = maxSkill;
				craftSkill.RawCurrent -= 19997f;
			}

			Skill scoutSkill = willy.FindSkill (SkillType.EXPLORE);
			if (scoutSkill.Current >= 19000f) {
				scoutSkill.Max = maxSkill;
				scoutSkill.RawCurrent -= 19997f;
			}

			Person xantos = Collection.GetObject<Person> ("person_xantos");
			Person zoe = Collection.GetObject<Person> ("person_zoe");
			Person zoeTeen = Collection.GetObject<Person> ("person_zoe_teen");
			Person hermit = Collection.GetObject<Person> ("person_hermit");

			// Hermit is locked when Xantos is not sealed, and zoe_teen is locked when Zoe is not
			// sealed; all four ids are read without checks, so they must exist in the game data.
			if (!xantos.IsSealed () && !hermit.IsLocked ()) {
				PersonExtension.Lock (hermit);
				Log.log (this, "FIX: Hermit upgrade");
			}

			if (!zoe.IsSealed () && !zoeTeen.IsLocked ()) {
				PersonExtension.Lock (zoeTeen);
				Log.log (this, "FIX: Zoe upgrade");
			}
		}

		/// <summary>
		/// Runs migration after a load in a fixed order. For an existing save, content is added
		/// first, then wants and objects are migrated, the tutorial stopped, world flags set,
		/// references re-pointed and missing content unlocked. ReReferenceData runs after
		/// TransformObjects so it sees the converted objects. The people, labor, building and
		/// resource cap steps are also skipped while the cookbook is being created. Special
		/// building effects, achievements and the shop always load, and the version is stamped
		/// last, so TransformWants still compares against the save's old version.
		/// </summary>
		public void Upgrade()
		{
			Log.log (this, "--- UPGRADE ---");
			if (!Collection.IsNewGame) {
				Log.log (this, "UPGRADE: Fix content because it's not a new game");
				UpdateContent ();
				TransformWants ();
				TransformObjects ();
				CancelTutorialOnUpgrade ();
				UnlockMissingWorldStates ();
				ReReferenceData (Collection.CookBook.Objects, Collection.GameData.Objects);
				UnlockMissingContent ();
			} else {
				Log.log (this, "UPGRADE: Skip fix content because it's a new game");
			}

			if (!Collection.IsNewGame && !Collection.IsCreatingCookbok) {
				FixPeople ();
				FixLabors ();
				FixBuildings ();
				FixResourceCaps ();
			}

			FixSpecialBuildingBuffs ();
			AchievementManager.instance.Load (Collection.GameData.Achievements);
			FixAchievements ();
			ShopManager.instance.Load ();

			Collection.GameData.CookBookVersion.Version = Collection.CookBook.Version;
			Collection.GameData.CookBookVersion.Revision = Collection.CookBook.Revision;
		}

		/// <summary>
		/// For each unlocked labor with an item modifier, any unlocked labor of a higher level for
		/// the same item instance makes it redundant. The lower labor is cancelled if occupied,
		/// removed from permanent work and locked. With levels 1 and 2 producing the same item and
		/// level 2 unlocked, level 1 is locked.
		/// </summary>
		private void FixLabors()
		{
			Log.log (this, "UPGRADE: Fix Labors");
			List<Labor> labors = Collection.GetGroup<Labor> ("labor");
			foreach (Labor labor in labors) {
				Log.log (this, "id: {0}, unlocked:{1}, busyWorking:{2}", labor.Id, !labor.IsLocked (), labor.IsBusyWorking ());
				if (labor.IsLocked ()) {
					continue;
				}

				if (labor.ItemModifier == null) {
					continue;
				}

				Labor current = labor;
				List<Labor> sameItemLabors = labors.FindAll (l => l.ItemModifier != null && l != current && l.ItemModifier.Item == current.ItemModifier.Item);
				foreach (Labor other in sameItemLabors) {
					if (other.Level <= labor.Level) {
						continue;
					}

					// a higher level labor for the same item is available, lock this one
					if (!other.IsLocked ()) {
						if (labor.IsOccupied ()) {
							Work.Cancel ((Location)labor);
						}
						Work.RemovePermanent (labor);
						Log.log (this, "locking labor: {0}", labor.Id);
						LocationExtension.Lock (labor);
					}
				}
			}
		}

		private void FixBuildings()
		{
			Log.log (this, "UPGRADE: Fix Buildings");
			List<Build> builds = Collection.GetGroup<Build> ("build");
			// The sort key is the tier level, with 1000 added for fire tiers so they come after
			// all others; a fire tier at level 2 sorts as 1002.
			IOrderedEnumerable<Build> orderedBuilds = builds.OrderBy (arg => arg.Tier.Level + (arg.Tier.Id.Equals ("fire") ? 1000 : 0));
			foreach (Build build in orderedBuilds) {
				if (!build.Amount.IsFull ()) {
					continue;
				}

				List<int> wantIds = null;
				// Only completed builds are considered. Each want that their completion triggered
				// is checked for an upgrade pair, and the first location is upgraded to the second
				// when the first is full and the second is still sealed.
				if (Collection.Instance.CompletedTriggers.TryGetValue (build.Id, out wantIds)) {
					foreach (int wantId in wantIds) {
						Want want = Collection.GetWant (wantId);
						List<Location> upgrade = Gain.FindUpgrade (want.Content);
						if (upgrade == null) {
							continue;
						}

						if (upgrade [0].Amount.IsFull () && upgrade [1].IsSealed ()) {
							Log.log (this, "FIX: Upgrading from {0} to {1}", upgrade [0].Id, upgrade [1].Id);
							Commands.Upgrade (upgrade [0], upgrade [1], false);
						}
					}
				}
			}
		}

		/// <summary>
		/// For every completed build, its limited wants are set again from current state: if every
		/// trigger location is full, the want's current becomes 0, otherwise 1. A want with no
		/// triggers counts as all full and is set to 0.
		/// </summary>
		private void ValidateWants()
		{
			Log.log (this, "UPGRADE: Validating Wants");
			foreach (var pair in Collection.GameData.Objects) {
				Build build = pair.Value as Build;
				if (build == null || !build.Amount.IsFull ()) {
					continue;
				}

				List<Want> wants = Collection.GetWants (build.Id);
				foreach (Want want in wants) {
					if (want.Amount.Unlimited) {
						continue;
					}

					int wantId = Collection.GetWantId (want);
					List<string> triggers = Collection.GetTriggers (wantId);
					bool allFull = true;
					foreach (string trigger in triggers) {
						Base obj = Collection.GetObject (trigger);
						Location location = obj as Location;
						allFull &= location.Amount.IsFull ();
					}

					if (allFull) {
						Log.log (this, "FIX: Want: {0},  Removing trigger", want.Id);
						want.Amount.RawCurrent = 0f;
					} else {
						Log.log (this, "FIX: Want: {0},  Adding trigger", want.Id);
						want.Amount.RawCurrent = 1f;
					}
				}
			}
		}

		/// <summary>
		/// Replays completion events for three explores that are already discovered, so the
		/// achievements loaded just before this step reflect older progress.
		/// </summary>
		private void FixAchievements()
		{
			Log.log (this, "UPGRADE: Fixing Achievements");
			Explore palms = Collection.GetObject<Explore> ("explore_palms");
			if (palms != null && palms.Discover != null && palms.Discover.Amount.IsFull ()) {
				AchievementManager.TriggerEvent (EventTrigger.COMPLETE_EXPLORE, "explore_palms", 1f, false);
				Log.log (this, "FIX: Fixing Achievement EXPLORE 1");
			}

			Explore plains = Collection.GetObject<Explore> ("explore_plains");
			if (plains != null && plains.Discover != null && plains.Discover.Amount.IsFull ()) {
				AchievementManager.TriggerEvent (EventTrigger.COMPLETE_EXPLORE, "explore_plains", 1f, false);
				Log.log (this, "FIX: Fixing Achievement EXPLORE 2");
			}

			Explore reef = Collection.GetObject<Explore> ("explore_reef");
			if (reef != null && reef.Discover != null && reef.Discover.Amount.IsFull ()) {
				AchievementManager.TriggerEvent (EventTrigger.COMPLETE_EXPLORE, "explore_reef", 1f, false);
				Log.log (this, "FIX: Fixing Achievement EXPLORE 3");
			}
		}

		/// <summary>
		/// Sets the cap of ordinary resources from the highest completed house tier level. Levels
		/// outside 1 to 21 change nothing, and level 3 picks 450. When a cap applies, gem and
		/// essence are reset to their cookbook Max instead of the cap.
		/// </summary>
		private void FixResourceCaps()
		{
			Log.log (this, "UPGRADE: Fixing ResourceCaps");
			int houseLevel = 0;
			List<Build> builds = Collection.GetGroup<Build> ("build");
			if (builds == null || builds.Count == 0) {
				return;
			}

			foreach (Build build in builds) {
				if (build.Tier.Id == "house" && build.Amount.IsFull ()) {
					houseLevel = Math.Max (houseLevel, build.Tier.Level);
					Log.log (this, "Current house level: {0}", houseLevel);
				}
			}

			// resource cap per house level, starting at level 1
			float[] caps = new float[] {
				240f, 300f, 450f, 600f, 750f, 900f, 1200f, 1500f, 1800f, 2200f, 4200f,
				6000f, 8200f, 13000f, 18000f, 30000f, 45000f, 68000f, 90000f, 130000f, 200000f
			};
			// Level 1 maps to index 0, so the cap for level n is caps[n-1]; the 21 entries cover
			// levels 1 to 21.
			if (houseLevel >= 1 && houseLevel <= caps.Length) {
				FixResourceCaps (caps [houseLevel - 1]);
			}

			Log.log (this, "FIX: Setting Resource cap");
		}

		private void FixResourceCaps(float maxCap)
		{
			Resource gem = Collection.GetObject<Resource> ("resource_gem");
			Resource essence = Collection.GetObject<Resource> ("resource_essence");
			Base gemBase = null;
			Base essenceBase = null;

			if (gem != null && Collection.CookBook.Objects.TryGetValue (gem.Id, out gemBase)) {
				Resource refGem = gemBase as Resource;
				if (refGem != null) {
					gem.Amount.Max = refGem.Amount.Max;
				}
			}

			if (essence != null && Collection.CookBook.Objects.TryGetValue (essence.Id, out essenceBase)) {
				Resource refEssence = essenceBase as Resource;
				if (refEssence != null) {
					essence.Amount.Max = refEssence.Amount.Max;
				}
			}

			Collection.GetGroup<Resource> ("resource").ForEach (resource => {
				if (gem == null || gem.Id == resource.Id) {
					return;
				}
				if (essence == null || essence.Id == resource.Id) {
					return;
				}
				resource.Amount.Max = maxCap;
			});
		}

		/// <summary>
		/// Returns the instance in source that has refItem's Id, so cost and equipment lists point
		/// at the object the game actually updates. refItem itself is returned when it is null, has
		/// no entry under its id, or already is that instance.
		/// </summary>
		public Item ReReferenceItem(Dictionary<string, Base> source, Item refItem)
		{
			if (refItem == null) {
				return refItem;
			}

			Base baseClass = null;
			if (source.TryGetValue (refItem.Id, out baseClass)) {
				if (baseClass != null && baseClass != refItem) {
					Item itemReference = baseClass as Item;
					if (itemReference != refItem) {
						return itemReference;
					} else {
						return refItem;
					}
				}
				return refItem;
			} else {
				return refItem;
			}
		}

		#region CREATE:

		/// <summary>
		/// Parses a recipe's stored XML again with a new reader and picks the builder by
		/// recipe.Group. A null recipe gives null, and so does any group without a case, such as
		/// food or consume. The explore group is built by CreateExplore, not CreateFriendExplore.
		/// Each builder starts with the reader positioned before the root element.
		/// </summary>
		public Base Create (Recipe recipe)
		{
			if (recipe == null) {
				return null;
			}
			XmlReader reader = CreateXMLReader (recipe.Content);
			switch (recipe.Group){
				case "explore":
					return CreateExplore (reader);
				case "forage":
					return CreateForage (reader);
				case "build":
					return CreateBuild (reader);
				case "part":
					return CreatePart (reader);
				case "resource":
					return CreateResource (reader);
				case "buff":
					return CreateBuff (reader);
				case "tool":
					return CreateTool (reader);
				case "hat":
					return CreateHat (reader);
				case "key":
					return CreateKey (reader);
				case "person":
					return CreatePerson (reader);
				case "want":
					return CreateWant (reader);
				case "story":
					return CreateStory (reader);
                case "shopItem":
                    return CreateShopItem(reader);
				case "labor":
					return CreateLabor (reader);
				case "mech":
					return CreateMech (reader);
			}

			return null;
		}

		/// <summary>
		/// Returns null when id has no recipe; the created object is returned but not added to any
		/// collection here.
		/// </summary>
		public Base Create (string id, Dictionary<string, Recipe> recipes)
		{
			Recipe recipe = null;
			if (recipes.TryGetValue (id, out recipe)) {
				return Create (recipe);
			}

			return null;
		}

		/// <summary>
		/// Only the first trigger element in the want's content is used. Its selection is evaluated
		/// by Filter.Parse relative to Commands.Origin, and the matched objects' ids are returned.
		/// A want without a trigger gives an empty list.
		/// </summary>
		public List<string> GetParsedTriggersFromWant(Want want)
		{
			List<string> parsedTriggers = new List<string>();

			XmlReader reader = CreateXMLReader(want.Content);

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "trigger") {
					string xml = reader.ReadOuterXml ();
					List<Base> selected = DriftwoodIsland.Logic.Filter.Parse(xml, Commands.Origin);
					parsedTriggers.AddRange(selected.Select(x => x.Id).ToList());
					break;
				}
			}

			return parsedTriggers;
		}

        #region CreateShopItem
        /// <summary>
        /// The root element supplies the id, the group from its name, a type parsed ignoring case
        /// and the dependsOn attribute; a missing or unknown type throws. The whole element is kept
        /// as Content.
        /// </summary>
        public ShopItem CreateShopItem(XmlReader reader)
        {
            reader.Read(); //Move to first child

            ShopItem item = new ShopItem();

            CreateBase<ShopItem>(reader, item);

            item.Type = (ShopItemType)Enum.Parse(typeof(ShopItemType), reader.GetAttribute("type"), true);
            item.Dependency = reader.GetAttribute("dependsOn");

            string content = reader.ReadOuterXml();
            item.Content = content;

            return item;
        }
        #endregion

        #region CreateWant
        /// <summary>
        /// Builds a want from its root element. With no count the want has one use, and
        /// count="infinite" makes it unlimited. A missing or non-numeric version defaults to 40,
        /// which TransformWants compares with the save's cookbook version. The element's outer XML
        /// is kept as Content for trigger parsing.
        /// </summary>
        public Want CreateWant (XmlReader reader)
		{
			reader.Read(); //Move to first child
			string version = reader.GetAttribute ("version");
			string stringCount = reader.GetAttribute ("count");
			Want want = new Want();

			CreateBase<Want>(reader, want);

			float count = 1f;
			want.Amount = new Amount ();

			// A count that is present but neither infinite nor numeric leaves the new Amount at
			// its constructed defaults.
			if (string.IsNullOrEmpty (stringCount)) {
				want.Amount.Max = count;
				want.Amount.RawCurrent = count;
				want.Amount.Min = 0f;
				want.Amount.Unlimited = false;
			} else if (!string.IsNullOrEmpty (stringCount) && stringCount == "infinite") {
				want.Amount.Unlimited = true;
			} else if (!string.IsNullOrEmpty (stringCount) && float.TryParse (stringCount, out count)) {
				count = Mathf.Min(1, count);
				want.Amount.Max = count;
				want.Amount.RawCurrent = count;
				want.Amount.Unlimited = false;
			}

			int v = 40;
			if(!string.IsNullOrEmpty (version) && int.TryParse(version, out v))
			{
				want.Version = v;
			}else
			{
				want.Version = 40;
			}

			string content = reader.ReadOuterXml ();
			want.Content = content;

			return want;
		}
		#endregion

		#region CreateStory
		/// <summary>
		/// Content and Telling both start as the same XML text.
		/// </summary>
		public Story CreateStory (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Story story = new Story ();

			CreateBase<Story>(reader, story);

			string content = reader.ReadOuterXml ();
			story.Content = content;
			story.Telling = content;
			return story;
		}
		#endregion

		#region CreateRehab
		/// <summary>
		/// Builds the rehab location paired with a person. Its id is the person's id plus _rehab,
		/// so person_zoe gets person_zoe_rehab. It has a one-minute duration, an empty cost and a
		/// new Lock, and shares the person's description and icon instances.
		/// </summary>
		public Rehab CreateRehab(Person person)
		{
			Rehab rehab = new Rehab();
			rehab.Group = "rehab";
			rehab.Id = person.Id + "_rehab";
			rehab.IsNew = true;
			rehab.Lock = new Lock();
			rehab.Cost = new  List<ItemAmount>();
			rehab.Duration = new Duration();
			rehab.Duration.Minutes = 1;
			rehab.DescriptionInfo = person.DescriptionInfo;
			rehab.IconInfo = person.IconInfo;
			return rehab;
		}
		#endregion

		#region CreateMech
		/// <summary>
		/// Mechs start with zero in all four skill types, an empty crew and item list, and a
		/// placeholder tool and hat with empty modifier lists. The CanEquip flags stay false unless
		/// an equipment element sets them. Group is forced to person after CreateBase, so mechs are
		/// found in the person group that FixPeople reads.
		/// </summary>
		public Mech CreateMech (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Mech mech = new Mech ();
			mech.Skills = new List<Skill>();
			mech.Skills.Add(new Skill(){ Type = SkillType.FORAGE, Max = 0, RawCurrent = 0 });
			mech.Skills.Add(new Skill(){ Type = SkillType.BUILD, Max = 0, RawCurrent = 0 });
			mech.Skills.Add(new Skill(){ Type = SkillType.FIGHT, Max = 0, RawCurrent = 0 });
			mech.Skills.Add(new Skill(){ Type = SkillType.EXPLORE, Max = 0, RawCurrent = 0 });


			mech.Crew = new List<Person> ();
			mech.Items = new List<Item> ();
			mech.Equipment = new Equipment ();
			mech.Equipment.CanEquipTool = false;
			mech.Equipment.CanEquipHat = false;
			mech.Equipment.Tool = new Tool ();
			mech.Equipment.Tool.SkillModifiers = new List <SkillModifier> ();
			mech.Equipment.Hat = new Data.Hat ();
			mech.Equipment.Hat.SkillModifiers = new List <SkillModifier> ();

			mech.Assignment = null;
			mech.Vanilla = false;

			CreateBase<Mech>(reader, mech);
			mech.Group = "person";

			while (reader.Read()) {
				switch (reader.NodeType) {
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "iconInfo":
						mech.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						mech.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "equipment":
						// A missing attribute means true, while an unparsable one gives false
						// because Boolean.TryParse writes false on failure; useHat="no" therefore
						// disables hats.
						bool useHat = true;
						bool useTool = true;

						string hat = reader.GetAttribute("useHat");
						string use = reader.GetAttribute("useTool");

						if( !string.IsNullOrEmpty(hat) )
						{
							Boolean.TryParse(hat, out useHat);
						}

						if( !string.IsNullOrEmpty(use) )
						{
							Boolean.TryParse(use, out useTool);
						}

						mech.Equipment.CanEquipTool = useTool;
						mech.Equipment.CanEquipHat = useHat;
						break;
					case "energy":
						mech.Energy = CreateEnergy (reader.ReadSubtree ());
						break;
					}
					break;
				}
			}

			return mech;
		}
		#endregion

		#region CreatePerson
		/// <summary>
		/// A person's equipment flags stay false unless an equipment element is present, and then
		/// each missing attribute enables its slot. So an equipment element with only
		/// useHat="false" allows a tool but no hat. Skills are added in element order, and Vanilla
		/// becomes true when any vanilla element appears.
		/// </summary>
		public Person CreatePerson (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Person person = new Person();
			person.Equipment = new Equipment ();
			person.Equipment.CanEquipTool = false;
			person.Equipment.CanEquipHat = false;
			person.Assignment = null;
			person.Vanilla = false;
			CreateBase<Person>(reader, person);

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "iconInfo": 
						person.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						person.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "lookInfo":
						person.LookInfo = CreateLookInfo (reader.ReadSubtree ());
						break;
					case "energy":
						person.Energy = CreateEnergy (reader.ReadSubtree ());
						break;
					case "skill":
						if(person.Skills == null)
						{
							person.Skills = new List<Skill>();
						}
						person.Skills.Add(CreateSkill (reader.ReadSubtree ()));
						break;
					case "equipment":
						bool useHat = true;
						bool useTool = true;

						string hat = reader.GetAttribute("useHat");
						string use = reader.GetAttribute("useTool");

						if( !string.IsNullOrEmpty(hat) )
						{
							Boolean.TryParse(hat, out useHat);
						}

						if( !string.IsNullOrEmpty(use) )
						{
							Boolean.TryParse(use, out useTool);
						}

						person.Equipment.CanEquipTool = useTool;
						person.Equipment.CanEquipHat = useHat;
						break;
					case "vanilla":
						person.Vanilla = true;
						break;
					}
					break;
				}
			}

			return person;
		}
		#endregion

		#region CreatePart
		/// <summary>
		/// The type attribute is parsed ignoring case; a value that is not a PartType member is
		/// logged and the part stays None.
		/// </summary>
		public Part CreatePart (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Part part = new Part ();

			string stringType = reader.GetAttribute ("type");
			part.Type = PartType.None;
			if (!string.IsNullOrEmpty (stringType)) {
				try{
				PartType type = (PartType)Enum.Parse (typeof(PartType), stringType, true);
				part.Type = type;
				}catch(Exception e){
					Log.log(part, e.Message);
				}
			}

			CreateBase<Part>(reader, part);

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						part.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						part.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						part.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						part.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					}
					break;
				}
			}

			return part;
		}
		#endregion

		#region CreateResource
		/// <summary>
		/// Resources, hats, tools, buffs and keys share this child layout, and each child element
		/// is parsed through its own subtree reader.
		/// </summary>
		public Resource CreateResource (XmlReader reader)
		{
			reader.Read(); //Move to first child
			Resource resource = new Resource ();

			CreateBase<Resource>(reader, resource);

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						resource.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						resource.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						resource.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						resource.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					}
					break;
				}
			}

			return resource;
		}
		#endregion

		#region CreateHat
		public Hat CreateHat (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Hat hat = new Hat ();

			CreateBase<Hat>(reader, hat);

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						hat.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						hat.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						hat.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						hat.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					// Skill modifiers accumulate in element order, and the list is created on the
					// first one.
					case "skillModifier": 
						if(hat.SkillModifiers == null)
						{
							hat.SkillModifiers = new List<SkillModifier>();
						}
						SkillModifier skills =  CreateSkillModifier (reader.ReadSubtree ());
						hat.SkillModifiers.Add(skills);
						break;
					}
					break;
				}
			}

			return hat;
		}
		#endregion

		#region CreateTool
		public Tool CreateTool (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Tool tool = new Tool ();

			// A missing layout stays Default, and an unknown value is caught and also gives
			// Default.
			tool.Layout = ItemLayout.Default;

			string layout = reader.GetAttribute("layout");

			if (layout != null){
				try{
					tool.Layout = (ItemLayout)Enum.Parse(typeof(ItemLayout), layout, true);
				}catch{
					tool.Layout = ItemLayout.Default; 
				}
			}

			CreateBase<Tool>(reader, tool);

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						tool.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						tool.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						tool.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						tool.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "skillModifier":
						if(tool.SkillModifiers == null)
						{
							tool.SkillModifiers = new List<SkillModifier>();
						}
						SkillModifier modifier =  CreateSkillModifier (reader.ReadSubtree ());
						tool.SkillModifiers.Add(modifier);
						break;
					}
					break;
				}
			}

			return tool;
		}
		#endregion

		#region CreateBuff
		public Buff CreateBuff (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Buff buff = new Buff ();

			CreateBase<Buff>(reader, buff);

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						buff.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						buff.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						buff.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						buff.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					// Buffs keep skill and energy modifiers together in one Modifiers list, in
					// element order.
					case "skillModifier":
						if(buff.Modifiers == null)
						{
							buff.Modifiers = new List<Modifier>();
						}
						DriftwoodIsland.Data.SkillModifier skills = 
							CreateSkillModifier (reader.ReadSubtree ());
						buff.Modifiers.Add (skills as Modifier);
						break;
					case "energyModifier":
						if(buff.Modifiers == null)
						{
							buff.Modifiers = new List<Modifier>();
						}
						EnergyModifier energy = 
							CreateEnergyModifier (reader.ReadSubtree ());
						buff.Modifiers.Add (energy as Modifier);
						break;
					}
					break;
				}
			}

			return buff;
		}
		#endregion

		#region CreateKey
		public Key CreateKey (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Key key = new Key ();

			CreateBase<Key>(reader, key);
			// Keys are visible unless the attribute is exactly false; any other value, or none,
			// counts as visible.
			key.Visible = reader.GetAttribute ("visible") == "false" ? false : true;

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						key.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						key.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						key.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						key.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					}
					break;
				}
			}

			return key;
		}
		#endregion

		#region CreateExplore
		/// <summary>
		/// Same parsing as CreateExplore, but it builds a FriendExplore. After parsing, the
		/// explore's Amount, Duration and Cost are the Discover's own instances, so a change made
		/// through either is seen by both.
		/// </summary>
		public FriendExplore CreateFriendExplore(XmlReader reader)
		{
			reader.Read(); //Move to first child

			FriendExplore explore = new FriendExplore();

			CreateBase<FriendExplore>(reader, explore);

			explore.Cost = new List<ItemAmount> ();

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch(reader.Name)
					{
					case "iconInfo":
						explore.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						explore.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "search":
						explore.Search = CreateSearch (reader.ReadSubtree ());
						break;
					case "discover":
						explore.Discover = CreateDiscover (reader.ReadSubtree ());
						break;
					}
					break;
				}
			}

			if (explore.Discover != null) {
				explore.Amount = explore.Discover.Amount;
				explore.Duration = explore.Discover.Duration;
				explore.Cost = explore.Discover.Cost;
			}

			return explore;
		}

		/// <summary>
		/// Explores hold their data in search and discover children. Once a discover is parsed, its
		/// Amount, Duration and Cost instances also become the explore's own; without a discover,
		/// the explore keeps the empty cost list created above.
		/// </summary>
		public Explore CreateExplore (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Explore explore = new Explore ();

			CreateBase<Explore>(reader, explore);

			explore.Cost = new List<ItemAmount> ();

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch(reader.Name)
					{
					case "iconInfo":
						explore.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						explore.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "search":
						explore.Search = CreateSearch (reader.ReadSubtree ());
						break;
					case "discover":
						explore.Discover = CreateDiscover (reader.ReadSubtree ());
						break;
					}
					break;
				}
			}

			if (explore.Discover != null) {
				explore.Amount = explore.Discover.Amount;
				explore.Duration = explore.Discover.Duration;
				explore.Cost = explore.Discover.Cost;
			}

			return explore;
		}
		#endregion

		#region CreateSearch
		/// <summary>
		/// The search starts locked and unlimited, with empty cost and parts lists that the cost
		/// and parts children fill in element order.
		/// </summary>
		public Search CreateSearch (XmlReader reader)
		{
			Search search = new Search ();
			search.Parts = new List<ItemAmount> ();

			CreateBase<Search>(reader, search);
			LockExtension.Lock (search);

			search.Cost = new List<ItemAmount> ();
			search.Amount = new Amount ();
			search.Amount.Unlimited = true;

			while (reader.Read ()) {
				switch (reader.NodeType) {
				case XmlNodeType.Element:
					switch (reader.Name) {
					case "duration":
						search.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "cost":
						XmlReader costReader = reader.ReadSubtree ();
						while (costReader.Read ()) {
							switch (costReader.NodeType) {
							case XmlNodeType.Element:
								switch (costReader.Name) {
								case "itemAmount":
									search.Cost.Add (CreateItemAmount (reader.ReadSubtree ()));
									break;
								}
								break;
							}
						}
						break;
					case "parts":
						XmlReader partsReader = reader.ReadSubtree ();
						while (partsReader.Read ()) {
							switch (partsReader.NodeType) {
							case XmlNodeType.Element:
								switch (partsReader.Name) {
								case "itemAmount":
									search.Parts.Add (CreateItemAmount (reader.ReadSubtree ()));
									break;
								}
								break;
							}
						}
						break;
					}
					break;
				}
			}
			return search;
		}
		#endregion

		#region CreateDiscover
		/// <summary>
		/// Discovers default to an unlimited amount that an amount child replaces; cost entries are
		/// appended in element order.
		/// </summary>
		public Discover CreateDiscover (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Discover discover = new Discover ();
			discover.Amount = new Amount ();
			discover.Amount.Unlimited = true;

			CreateBase<Discover>(reader, discover);

			discover.Cost = new List<ItemAmount> ();

			while (reader.Read ()) {
				switch (reader.NodeType) {
				case XmlNodeType.Element:
					switch (reader.Name) {
					case "duration":
						discover.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						discover.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "cost":
						XmlReader costReader = reader.ReadSubtree ();
						while (costReader.Read ()) {
							switch (costReader.NodeType) {
							case XmlNodeType.Element:
								switch (costReader.Name) {
								case "itemAmount":
									discover.Cost.Add (CreateItemAmount (reader.ReadSubtree ()));
									break;
								}
								break;
							}
						}
						break;
					}
					break;
				}
			}
			return discover;
		}
		#endregion

		#region CreateForage
		/// <summary>
		/// Forages default to an unlimited amount, and amount, gain and cost children override
		/// that. Only one gained item is kept: with several itemAmount entries under gain, the last
		/// one wins.
		/// </summary>
		public Forage CreateForage (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Forage forage = new Forage ();

			CreateBase<Forage>(reader, forage);

			forage.Cost = new List<ItemAmount> ();
			forage.Amount = new Amount ();
			forage.Amount.Unlimited = true;

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:

					switch (reader.Name) {
					case "duration":
						forage.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						forage.Amount = CreateForageAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						forage.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						forage.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "gain":
						XmlReader gainReader = reader.ReadSubtree ();
						while (gainReader.Read()) {
							switch(gainReader.NodeType)
							{
							case XmlNodeType.Element:
								switch(gainReader.Name){
								case "itemAmount":
									forage.ItemAmount = CreateItemAmount(reader.ReadSubtree());
									break;
								}
								break;
							}
						}
						break;
					case "cost":
						XmlReader costReader = reader.ReadSubtree ();
						while (costReader.Read()) {
							switch(costReader.NodeType)
							{
							case XmlNodeType.Element:
								switch(costReader.Name){
								case "itemAmount":
									forage.Cost.Add(CreateItemAmount(reader.ReadSubtree()));
									break;
								}
								break;
							}
						}
						break;
					}
					break;
				}
			}

			return forage;
		}
		#endregion

		#region CreateBuild
		/// <summary>
		/// Builds start with an empty amount, cost and parts; tier, duration and amount children
		/// fill the rest, and FixBuildings and the camp layout later read Tier.
		/// </summary>
		public Build CreateBuild (XmlReader reader)
		{
			reader.Read(); //Move to first child

			Build build = new Build ();
			CreateBase<Build>(reader, build);
			build.Amount = new Amount();
			build.Cost = new List<ItemAmount>();
			build.Parts = new List<ItemAmount>();

			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:
					switch (reader.Name) {
					case "duration":
						build.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						build.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						build.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						build.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "tier":
						build.Tier = CreateTier (reader.ReadSubtree ());
						break;
					case "cost":
						XmlReader costReader = reader.ReadSubtree ();
						while (costReader.Read ()) {
							switch (costReader.NodeType) {
							case XmlNodeType.Element:
								switch (costReader.Name) {
								case "itemAmount":
									build.Cost.Add (CreateItemAmount (reader.ReadSubtree ()));
									break;
								}
								break;
							}
						}
						break;
					case "parts":
						XmlReader partsReader = reader.ReadSubtree ();
						while (partsReader.Read ()) {
							switch (partsReader.NodeType) {
							case XmlNodeType.Element:
								switch (partsReader.Name) {
								case "itemAmount":
									build.Parts.Add (CreateItemAmount (reader.ReadSubtree ()));
									break;
								}
								break;
							}
						}
						break;
					}
					break;
				}
			}
			return build;
		}
		#endregion

		#region CreateLabor
		/// <summary>
		/// The labor type defaults to Forest, and a present but unknown type attribute throws.
		/// Defaults of level 1, one slot and factors of 1 apply until tier or factor children
		/// replace them.
		/// </summary>
		public Labor CreateLabor (XmlReader reader)
		{
			reader.Read(); //Move to first child
			Labor labor = new Labor ();
			labor.Type = LaborType.Forest;

			string type = reader.GetAttribute("type");
			if (!string.IsNullOrEmpty (type)) {
				labor.Type = (LaborType)Enum.Parse (typeof(LaborType), type, true);
			}

			CreateBase<Labor>(reader, labor);
			labor.Cost = new List<ItemAmount> ();
			labor.Level = 1;
			labor.Slots = 1;
			labor.BaseFactor = 1f;
			labor.SkillFactor = 1f;
			labor.Amount = new Amount ();
			labor.Amount.Unlimited = true;


			while (reader.Read()) {
				switch(reader.NodeType)
				{
				case XmlNodeType.Element:
					switch (reader.Name) {
					case "duration":
						labor.Duration = CreateDuration (reader.ReadSubtree ());
						break;
					case "amount":
						labor.Amount = CreateAmount (reader.ReadSubtree ());
						break;
					case "iconInfo":
						labor.IconInfo = CreateIconInfo (reader.ReadSubtree ());
						break;
					case "descriptionInfo":
						labor.DescriptionInfo = CreateDescriptionInfo (reader.ReadSubtree ());
						break;
					case "tier":
						int level = 0;
						int slots = 0;
						bool unlimited = false;

						// Missing numbers in a tier become 0, and limit falls back to slots; tier
						// level="2" slots="3" gives Level 2, Slots 3 and Limit 3.
						int.TryParse(reader.GetAttribute("level"), out level);
						int.TryParse(reader.GetAttribute("slots"), out slots);
						int limit = 0;
						if(int.TryParse(reader.GetAttribute("limit"), out limit))
						{
							labor.Limit = limit;
						}else
						{
							labor.Limit = slots;
						}
						Boolean.TryParse(reader.GetAttribute("unlimited"), out unlimited);

						labor.Slots = slots;
						labor.Level = level;
						labor.Unlimited = unlimited;
						break;
					case "factor":
						// Any factor attribute left out becomes 0 rather than the default 1;
						// factor skill="0.5" alone sets SkillFactor 0.5 and BaseFactor 0.
						float baseFactor = 0f;
						float skillFactor = 0f;

						float.TryParse(reader.GetAttribute("skill"), out skillFactor);
						float.TryParse(reader.GetAttribute("base"), out baseFactor);

						labor.SkillFactor = skillFactor;
						labor.BaseFactor = baseFactor;
						break;
					case "itemModifier":
						// The item is looked up by the modifier's own id attribute among the
						// objects already in Collection.
						labor.ItemModifier = CreateItemModifier(reader.ReadSubtree (), null);
						break;
					case "cost":
						XmlReader costReader = reader.ReadSubtree ();
						while (costReader.Read ()) {
							switch (costReader.NodeType) {
							case XmlNodeType.Element:
								switch (costReader.Name) {
								case "itemAmount":
									labor.Cost.Add (CreateItemAmount (reader.ReadSubtree ()));
									break;
								}
								break;
							}
						}
						break;
					}
					break;
				}
			}

			return labor;
		}
		#endregion

		#region CreateXml

		/// <summary>
		/// Every reader skips comments and whitespace-only nodes, so the Read loops in this class
		/// never stop on either.
		/// </summary>
		public XmlReader CreateXMLReader(string xml)
		{
			StringReader reader = new StringReader(xml);
			XmlReaderSettings settings = new XmlReaderSettings ();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;

			return XmlReader.Create (reader, settings);
		}
	
		/// <summary>
		/// Logs the exception and returns null if the text is not well-formed XML, instead of
		/// throwing.
		/// </summary>
		public XmlDocument CreateXmlDocument(string xml)
		{
			XmlDocument doc = null;
			try
			{
				using(StringReader sr = new StringReader(xml))
				{
					XmlReader reader = CreateXMLReader (xml);
					doc = new XmlDocument();
					doc.Load(reader);
				}
			}catch(Exception e )
			{
				Debug.LogException(e);
			}
			return doc;
		}

		/// <summary>
		/// Indented formatting with zero indentation puts each element on its own line with no
		/// leading spaces.
		/// </summary>
		public string CreateXmlString(XmlNode node)
		{
			string ret = null;
			using (StringWriter stringWriter = new StringWriter ())
			{
				using(XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
				{
					xmlTextWriter.Formatting = Formatting.Indented;
					xmlTextWriter.Indentation = 0;
					node.WriteTo(xmlTextWriter);
				}

				ret = stringWriter.ToString();
			}
			return ret;
		}

		#endregion

		#endregion

		#endregion

		#region HELPER METHODS:

		/// <summary>
		/// Reads the root element's id and group, then keeps the element's whole outer XML, so
		/// Create can later parse it again from the start with the matching builder.
		/// </summary>
		public Recipe CreateRecipe (XmlReader reader)
		{
			reader.Read (); //Move to first child

			Recipe recipe = new Recipe ();

			CreateBase<Recipe>(reader, recipe);

			string content = reader.ReadOuterXml ();
			recipe.Content = content;

			return recipe;
		}

		/// <summary>
		/// Energy takes its min, max and current from the root element's attributes.
		/// </summary>
		public Energy CreateEnergy (XmlReader reader)
		{
			reader.Read (); //Move to first child

			Energy energy = new Energy ();
			CreateAmount<Energy> (reader, energy);

			return energy;
		}

		public Skill CreateSkill (XmlReader reader)
		{
			reader.Read (); //Move to first child
											
			Skill skill = new Skill ();
			// The skill type must be present and is parsed ignoring case; Spy skills are hidden.
			// Passing overrideMax false lets current exceed max, so current="120" max="100" stays
			// 120 over 100.
			skill.Type = (SkillType)Enum.Parse (typeof(SkillType), reader.GetAttribute ("type"), true);
			skill.IsHidden = skill.Type == SkillType.Spy;
			skill.Overflow = true;
			CreateAmount<Skill> (reader, skill, false);

			return skill;
		}

		/// <summary>
		/// Chance and amounts come from the root element. The item is looked up by its id and built
		/// from the cookbook recipes if it does not exist yet. The reader is closed here, so
		/// callers pass a subtree reader they do not read further.
		/// </summary>
		public ItemAmount CreateItemAmount (XmlReader reader)
		{
			reader.Read (); //Move to first child

			ItemAmount itemAmount = new ItemAmount ();
			itemAmount.Chance = CreateChance (reader);

			CreateAmount<Amount>(reader, itemAmount);

			itemAmount.Item = FindItem (CreateItemId(reader));
			reader.Close ();
			return itemAmount;
		}

		public Amount CreateForageAmount(XmlReader reader)
		{
			Amount amount = CreateAmount (reader);
			return amount;
		}

		public string CreateItemId (XmlReader reader)
		{
			string id = reader.GetAttribute ("id");
			return id;
		}

		/// <summary>
		/// A missing or non-numeric chance means 1.
		/// </summary>
		public float CreateChance(XmlReader reader)
		{
			float chance = 1f;
			if(float.TryParse (reader.GetAttribute("chance"), out chance))
			{
				return chance;
			}
			return 1f;
		}

		public Amount CreateAmount (XmlReader reader)
		{
			reader.Read (); //Move to first child


			Amount amount = new Amount ();
			CreateAmount<Amount> (reader, amount);

			return amount;
		}

		/// <summary>
		/// Tries Collection first, then calls Create with the recipe from
		/// Collection.CookBook.Recipes and looks again; the result is null if the item is still not
		/// found.
		/// </summary>
		public Item FindItem(string id)
		{
			Item reference = Collection.GetObject<Item>(id);
			if(reference == null)
			{
				Create (id, Collection.CookBook.Recipes);
			}
			reference = Collection.GetObject<Item>(id);

			return reference;
		}



		/// <summary>
		/// Reads min, max and current from the current element. When current is given, min is
		/// forced to 0 and, with overrideMax, max is raised to at least current: min="5" max="10"
		/// current="20" yields Min 0, Max 20, RawCurrent 20. Missing attributes become 0, and
		/// Unlimited is always reset to false.
		/// </summary>
		public void CreateAmount <T> (XmlReader reader, T amount, bool overrideMax = true) where T : Amount
		{
			float min = 0f, max = 0f;
			float current = 0f;
			float.TryParse (reader.GetAttribute ("min"), out min);
			float.TryParse (reader.GetAttribute ("max"), out max);

			if (float.TryParse (reader.GetAttribute ("current"), out current)) {
				if(overrideMax && max < current)
				{
					max = current; 
				}
				min = 0f;
			}
			amount.Unlimited = false;
			amount.RawCurrent = current;
			amount.Min = min;
			amount.Max = max;
		}


		/// <summary>
		/// Every parsed object starts marked new, with a new Lock and empty memory; Id is the id
		/// attribute and Group is the current element's name.
		/// </summary>
		public void CreateBase<T> (XmlReader reader, T obj) where T : DriftwoodIsland.Data.Base
		{
			obj.Lock = new Lock();
			obj.Id = CreateId (reader);
			obj.Group = CreateGroupId(reader);
			obj.IsNew = true;
			obj.Memory = new List<string> ();
		}

		/// <summary>
		/// Missing parts become 0, so hours="2" gives 0 days, 2 hours, 0 minutes and 0 seconds. The
		/// reader is closed afterward.
		/// </summary>
		public Duration CreateDuration (XmlReader reader)
		{
			reader.Read (); //Move to first child

			Duration duration = new Duration ();
			int days, hours, minutes;
			int sec = 0;
			int.TryParse (reader.GetAttribute ("days"), out days);
			int.TryParse (reader.GetAttribute ("hours"), out hours);
			int.TryParse (reader.GetAttribute ("minutes"), out minutes);
			int.TryParse (reader.GetAttribute ("seconds"), out sec);

			duration.Days = days;
			duration.Hours = hours;
			duration.Minutes = minutes;
			duration.Seconds = sec;

			reader.Close ();

			return duration;
		}

		/// <summary>
		/// Reads the icon and groupIcon ids anywhere inside the element; a later duplicate
		/// overwrites an earlier one.
		/// </summary>
		public IconInfo CreateIconInfo(XmlReader reader)
		{
			IconInfo icon = new IconInfo ();
			while (reader.Read ()) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "icon") {
					icon.IconId = reader.GetAttribute ("id");
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "groupIcon") {
					icon.GroupIconId = reader.GetAttribute ("id");
				}
			}

			return icon;
		}

		/// <summary>
		/// Each text field starts as an empty string. A title, description or subtitle with an i18n
		/// id above 0 stores the id and the translated text; otherwise the element's inline text is
		/// used. The stored ids let Localize refresh the text later.
		/// </summary>
		public DescriptionInfo CreateDescriptionInfo(XmlReader reader)
		{
			DescriptionInfo info = new DescriptionInfo ();
			info.Description = string.Empty;
			info.Subtitle = string.Empty;
			info.Title = string.Empty;

			int id = 0;
			while (reader.Read ()) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "title") {
					id = GetTranslationId(reader);
					if(id > 0)
					{
						info.TitleId = id;
						info.Title = GetTranslation(id);
					}else
					{
						info.Title = reader.ReadString();
					}
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "description") {
					id = GetTranslationId(reader);
					if(id > 0)
					{
						info.DescriptionId = id;
						info.Description = GetTranslation(id);
					}else
					{
						info.Description = reader.ReadString();
					}
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "subtitle") {
					id = GetTranslationId(reader);
					if(id > 0)
					{
						info.SubtitleId = id;
						info.Subtitle = GetTranslation(id);
					}else
					{
						info.Subtitle = reader.ReadString();
					}
				}
			}

			return info;
		}

		/// <summary>
		/// Reads the five body part icon ids; a missing element leaves that id unset.
		/// </summary>
		public LookInfo CreateLookInfo(XmlReader reader)
		{
			LookInfo look = new LookInfo ();
			while (reader.Read ()) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "body") {
					look.BodyIconId = reader.GetAttribute ("id");
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "head") {
					look.HeadIconId = reader.GetAttribute ("id");
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "hair") {
					look.HairIconId = reader.GetAttribute ("id");
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "armEquiped") {
					look.ArmEquipedIconId = reader.GetAttribute ("id");
				} else if (reader.NodeType == XmlNodeType.Element && reader.Name == "armNotEquiped") {
					look.ArmNotEquipedIconId = reader.GetAttribute ("id");
				}
			}

			return look;
		}
		#region CreateModifier

		/// <summary>
		/// When id is null, the modifier element's own id attribute names the item, which is taken
		/// from the objects already in Collection.
		/// </summary>
		public ItemModifier CreateItemModifier (XmlReader reader, string id = null)
		{
			reader.Read ();

			if (id == null) {
				id = reader.GetAttribute ("id");
			}

			ItemModifier itemModifier = new ItemModifier ();
			CreateModifier<ItemModifier> (reader, itemModifier);
			itemModifier.Item = Collection.GetObject<Item> (id);

			return itemModifier;
		}

		public ItemAmountModifier CreateItemAmountModifier (XmlReader reader)
		{
			reader.Read ();

			ItemAmountModifier itemModifier = new ItemAmountModifier ();
			CreateModifier<ItemAmountModifier> (reader, itemModifier);

			return itemModifier;
		}

		public EnergyModifier CreateEnergyModifier (XmlReader reader)
		{
			reader.Read ();

			EnergyModifier energyModifier = new EnergyModifier ();
			CreateModifier<EnergyModifier> (reader, energyModifier);

			return energyModifier;
		}

		/// <summary>
		/// Skill modifiers must name a type, which is parsed ignoring case.
		/// </summary>
		public SkillModifier CreateSkillModifier (XmlReader reader)
		{
			reader.Read ();

			SkillModifier skillModifier = new SkillModifier ();
			CreateModifier<SkillModifier> (reader, skillModifier);

			skillModifier.Type = (SkillType)Enum.Parse (typeof(SkillType), reader.GetAttribute ("type"), true);

			return skillModifier;
		}

		public DurationModifier CreateDurationModifier (XmlReader reader)
		{
			reader.Read ();

			DurationModifier durationModifier = new DurationModifier ();
			CreateModifier<DurationModifier> (reader, durationModifier);

			return durationModifier;
		}

		/// <summary>
		/// Numeric max and current go to Max and Current, while a non-numeric value is kept as a
		/// target name instead, so max="energy" leaves Max 0 and TargetMax "energy". Missing values
		/// give 0 and a null target, and the percent attributes default to 0.
		/// </summary>
		public void CreateModifier<T> (XmlReader reader, T modifier) where T : Modifier
		{
			float min = 0f;
			float max = 0f;
			float current = 0f;
			float percentCurrent = 0f;
			float.TryParse (reader.GetAttribute ("percentCurrent"), out percentCurrent);
			float percentMax = 0f;
			float.TryParse (reader.GetAttribute ("percentMax"), out percentMax);

			float.TryParse (reader.GetAttribute ("min"), out min);

			if (float.TryParse (reader.GetAttribute ("max"), out max)) {
			} else {
				modifier.TargetMax = reader.GetAttribute ("max");
			}

			if (float.TryParse (reader.GetAttribute ("current"), out current)) {
			} else {
				modifier.TargetCurrent = reader.GetAttribute ("current");
			}

			modifier.Current = current;
			modifier.Min = min;
			modifier.Max = max;
			modifier.PercentMax = percentMax;
			modifier.PercentCurrent = percentCurrent;

			if (string.IsNullOrEmpty (modifier.TargetCurrent) && string.IsNullOrEmpty (modifier.TargetMax)) {
				// only set it if set to an actual value.
				if (!Mathf.Approximately (modifier.PercentCurrent, 0)) {
					modifier.TargetCurrent = "percentCurrent";
				}
				if (!Mathf.Approximately (modifier.PercentMax, 0)) {
					modifier.TargetCurrent = "percentMax";
				}

			}
		}
		#endregion

		/// <summary>
		/// Tier id and level come from attributes, and a missing level gives 0. A category must be
		/// a BuildCategory name, with case ignored, or is None when absent. The tier is visible
		/// only when the attribute is exactly true.
		/// </summary>
		public Tier CreateTier (XmlReader reader)
		{
			reader.Read (); //Move to first child

			Tier tier = new Tier ();
			tier.Id = CreateId (reader);
			int level = 0;
			if (int.TryParse (reader.GetAttribute ("level"), out level)) {
				tier.Level = level;
			} else {
				tier.Level = 0;
			}

			if (reader.GetAttribute ("category") != null) {
				tier.Category = (BuildCategory)Enum.Parse (typeof(BuildCategory), reader.GetAttribute ("category"), true);
			} else {
				tier.Category = BuildCategory.None;
			}
			tier.Visible = reader.GetAttribute ("visible") == "true" ? true : false;

			return tier;
		}

		public string CreateId (XmlReader reader)
		{
			string id = reader.GetAttribute ("id");
			return id;
		}

		/// <summary>
		/// The group is the element name, so an element written as build with id x gives the group
		/// build.
		/// </summary>
		public string CreateGroupId(XmlReader reader)
		{
			return reader.Name;
		}

		/// <summary>
		/// int.TryParse writes 0 on failure, so a missing level returns 0, not the initial 1.
		/// </summary>
		public int CreateLevel (XmlReader reader)
		{
			int level = 1;
			int.TryParse (reader.GetAttribute ("level"), out level);

			return level;
		}

		#endregion HELPER_METHODS

		#region TranslationHelper Methods

		/// <summary>
		/// An id of 0 means no translation and returns null.
		/// </summary>
		public string GetTranslation(int tId)
		{
			if (tId == 0) { return null; }
			
			return Localization.Get(tId);
		}
		
		/// <summary>
		/// A missing or non-numeric i18n attribute gives 0, which the callers treat as no
		/// translation.
		/// </summary>
		public int GetTranslationId(XmlReader reader)
		{
			int tId = 0;
			Int32.TryParse(reader.GetAttribute("i18n"), out tId);
			
			return tId;
		}

		#endregion
	}
}
