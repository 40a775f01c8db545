/*
 * Acts as a lazily created singleton that holds the game's live state (GameData: objects, groups,
 * stories, garden, selections) and its recipe data (CookBook: wants, trigger indices, shop items),
 * plus a sprite table for icons. Almost every member is static and reaches the data through
 * Instance, so the first access anywhere builds the object. Wants are indexed two ways: trigger
 * name to want ids, and want id to trigger names. Removing a want's triggers records its id under
 * each trigger in CompletedTriggers, which FindEnergyUpgrades and FindSkillUpgrades later turn
 * into bonuses for completed builds. Assigning GameData triggers an upgrade or a want reload, then
 * localization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
    public partial class Collection
    {
        /// <summary>
        /// Created on first use by the Instance getter; AddIcons reads this field directly, so that
        /// method must run only after the getter has created it.
        /// </summary>
        private static Collection instance;

        /// <summary>
        /// Each lock covers only the read or swap of its reference, plus the GameData setter's
        /// reload; callers that change the returned dictionaries do so outside the lock.
        /// </summary>
        private static readonly object gameDataLock = new object();
        private static readonly object coookbookLock = new object();
        private static readonly object saveLoadLock = new object();
        private static readonly object completedTriggersLock = new object();

        private bool isGameDataLoaded;
        private bool isCookBookLoaded;
        /// <summary>
        /// Picks the upgrade path on the next GameData assignment; the setter clears it afterwards,
        /// so it applies to one assignment only.
        /// </summary>
        private bool doUpgrade;
        private bool isNewGame;
        private bool isCreatingCookbok;
        /// <summary>
        /// Used as a suffix when looking up icons, so a flavored sprite named "id_flavor" is
        /// preferred over the plain "id" sprite.
        /// </summary>
        private string flavor;
        private SaveLoad saveLoad;
        private Factory factory;
        private GameData gameData;
        private CookBook cookBook;
        /// <summary>
        /// Keyed by sprite name; filled once by AddIcons, and the first sprite registered under a
        /// name is the one kept.
        /// </summary>
        private Dictionary<string, Sprite> sprites;
        /// <summary>
        /// Maps a trigger name to the ids of wants that RemoveTriggers took off that trigger; it is
        /// emptied whenever a new CookBook is assigned.
        /// </summary>
        private Dictionary<string, List<int>> completedTriggers;

        public Collection()
        {
            factory = new Factory();
            gameData = new GameData();
            cookBook = new CookBook();
            saveLoad = new SaveLoad();

            gameData = new GameData();
            cookBook = new CookBook();
            sprites = new Dictionary<string, Sprite>();
            CompletedTriggers = new Dictionary<string, List<int>>();
        }

        #region Static Properties

        public static string Flavor
        {
            get { return Instance.flavor; }
            set { Instance.flavor = value; }
        }
        public static bool IsCreatingCookbok
        {
            get { return Instance.isCreatingCookbok; }
            set { Instance.isCreatingCookbok = value; }
        }
        public static bool IsNewGame
        {
            get { return Instance.isNewGame; }
            set { Instance.isNewGame = value; }
        }
        public static bool DoUpgrade
        {
            get { return Instance.doUpgrade; }
            set { Instance.doUpgrade = value; }
        }
        public static bool IsGameDataLoaded
        {
            get { return Instance.isGameDataLoaded; }
            set { Instance.isGameDataLoaded = value; }
        }
        public static bool IsCookBookLoaded
        {
            get { return Instance.isCookBookLoaded; }
            set { Instance.isCookBookLoaded = value; }
        }
        /// <summary>
        /// Builds the singleton on first access and, while the sprite table is still empty, copies
        /// in the sprites from Icons.instance if that object exists, so icons load on the first
        /// access after Icons is ready.
        /// </summary>
        public static Collection Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Collection();
                }

                if (Icons.instance != null && instance.sprites.Count == 0)
                {
                    AddIcons(Icons.instance.List);
                }

                return instance;
            }
        }
        public static Factory Factory { get { return Instance.factory; } }
        /// <summary>
        /// The getter returns the current reference under gameDataLock; the setter swaps the
        /// reference and then rebuilds dependent state while still holding the lock.
        /// </summary>
        public static GameData GameData
        {
            get
            {
                lock (gameDataLock)
                {
                    return Instance.gameData;
                }
            }
            set
            {
                lock (gameDataLock)
                {
                    Instance.gameData = value;

                    // With DoUpgrade set, the factory upgrades the new data; otherwise generated
                    // wants are registered, loaded into the cookbook and cleaned up, so exactly
                    // one of the two paths runs per assignment.
                    if (DoUpgrade)
                    {
                        Log.log(instance, "upgrading");
                        Factory.Upgrade();
                    }
                    else
                    {
                        Factory.RegisterGeneratedWants();
                        Factory.LoadWantsToCookbook(Instance.gameData);
                        Commands.CleanUpWants();
                    }

                    // Localization and the LaborManager reload run on both paths, after the wants
                    // are in place.
                    Factory.Localize(Instance.gameData);

                    if (LaborManager.instance != null)
                    {
                        LaborManager.instance.Load();
                    }

                    // Reset so that a later assignment goes down the reload path unless DoUpgrade
                    // is set again.
                    DoUpgrade = false;
                }
            }
        }
        public static CookBook CookBook
        {
            get
            {
                lock (coookbookLock)
                {
                    return Instance.cookBook;
                }
 
            }
            // Clears the completed-trigger record before the swap, so triggers removed under the
            // old cookbook do not carry over to the new one.
            set
            {
                lock (coookbookLock)
                {
                    Instance.CompletedTriggers.Clear();
                    Instance.cookBook = value;
                }

            }
        }
        public static SaveLoad SaveLoad
        {
            get
            {
                lock (saveLoadLock)
                {
                    return Instance.saveLoad;
                }
            }
        }

        #endregion

        #region FlexData

        // garden

        // only one garden
        public static string LoadGardenData(string gardenId)
        {
            // Returns null for an empty id, a missing garden table or an unknown id, so callers
            // only need to check for null.
            if (string.IsNullOrEmpty(gardenId))
            {
                return null;
            }

            if (GameData.Garden == null)
            {
                return null;
            }

            string value = null;
            if (GameData.Garden.TryGetValue(gardenId, out value))
            {
                return value;
            }

            return null;
        }

        // only one garden
        public static void SaveGardenData(string gardenId, string gardenData)
        {
            // Creates the garden table even when the call then returns early for an empty id or
            // empty data, so empty data never overwrites a stored entry.
            if (GameData.Garden == null)
            {
                GameData.Garden = new Dictionary<string, string>();
            }

            if (string.IsNullOrEmpty(gardenId))
            {
                return;
            }
            if (string.IsNullOrEmpty(gardenData))
            {
                return;
            }
            if (false == GameData.Garden.ContainsKey(gardenId))
            {
                GameData.Garden.Add(gardenId, gardenData);
            }
            else
            {
                GameData.Garden[gardenId] = gardenData;
            }
        }

        #endregion

        /// <summary>
        /// Adds up the energy bonuses of the wants recorded as completed for each finished build;
        /// builds that are null or unfinished contribute nothing.
        /// </summary>
        public static EnergyModifier FindEnergyUpgrades()
        {
            EnergyModifier newEnergyModifier = new EnergyModifier();

            List<Build> builds = GetGroup<Build>("build");
            List<Want> completeWants = new List<Want>();

            foreach (Build build in builds)
            {
                if (build == null)
                {
                    continue;
                }

                if (false == build.IsComplete())
                {
                    continue;
                }

                List<int> wantIds;
                // The cookbook's completed-trigger map is looked up by build id; ids that
                // GetWant(int) cannot find become null entries, which the next loop skips.
                if (CookBook.CompletedTriggers.TryGetValue(build.Id, out wantIds))
                {
                    List<Want> wants = wantIds.ConvertAll(GetWant);
                    completeWants.AddRange(wants);
                }
            }

            // Removes wants that several builds share, so each bonus is counted once.
            completeWants = completeWants.Distinct().ToList();

            foreach (var want in completeWants)
            {
                if (want == null)
                {
                    continue;
                }
                List<EnergyModifier> energyModifiers = Gain.FindEnergyModifiers(want.Content);

                if (energyModifiers != null && energyModifiers.Count > 0)
                {
                    foreach (EnergyModifier modifier in energyModifiers)
                    {
                        // Only Max grows. For example, two completed wants whose modifiers add 5
                        // and 3 give a Max of 8.
                        newEnergyModifier.Max += modifier.Add().max;
                    }
                }
            }

            return newEnergyModifier;
        }


        /// <summary>
        /// Collects completed wants the same way as FindEnergyUpgrades, but keeps one total
        /// modifier per SkillType instead of a single energy total.
        /// </summary>
        public static Dictionary<SkillType, SkillModifier> FindSkillUpgrades()
        {
            Dictionary<SkillType, SkillModifier> newSkillModifiers = new Dictionary<SkillType, SkillModifier>();

            List<Build> builds = GetGroup<Build>("build");
            List<Want> completeWants = new List<Want>();

            foreach (Build build in builds)
            {
                if (build == null)
                {
                    continue;
                }
                if (false == build.IsComplete())
                {
                    continue;
                }
                List<int> wantIds;
                if (CookBook.CompletedTriggers.TryGetValue(build.Id, out wantIds))
                {
                    List<Want> wants = wantIds.ConvertAll(GetWant);
                    completeWants.AddRange(wants);
                }
            }

            completeWants = completeWants.Distinct().ToList();

            foreach (var want in completeWants)
            {
                if (want == null)
                {
                    continue;
                }
                List<SkillModifier> skillModifiers = Gain.FindSkillModifiers(want.Content);

                if (skillModifiers != null && skillModifiers.Count > 0)
                {
                    foreach (SkillModifier modifier in skillModifiers)
                    {
                        SkillModifier newSkillModifier = null;
                        // The first modifier of a type creates that type's entry; later ones add
                        // to it. For example, two Fishing modifiers of Current 1/Max 2 and Current
                        // 2/Max 3 give Current 3 and Max 5.
                        if (false == newSkillModifiers.TryGetValue(modifier.Type, out newSkillModifier))
                        {
                            newSkillModifier = new SkillModifier();
                            newSkillModifier.Type = modifier.Type;
                            newSkillModifiers.Add(modifier.Type, newSkillModifier);
                        }

                        newSkillModifier.Current += modifier.Current;
                        newSkillModifier.Max += modifier.Max;
                    }
                }
            }

            return newSkillModifiers;
        }


        #region GameData

        /// <summary>
        /// Finds the object by reference, not by its Id or Group, so it still removes an object
        /// whose key no longer matches its fields; only the first group holding it is changed.
        /// </summary>
        public static void CleanupObject(Base obj)
        {
            string objKey = null;
            string groupKey = null;

            foreach (var ID in GameData.Objects)
            {
                if (ID.Value == obj)
                {
                    objKey = ID.Key;
                    break;
                }
            }

            foreach (var G in GameData.Groups)
            {
                foreach (var B in G.Value)
                {
                    if (B == obj)
                    {
                        groupKey = G.Key;
                        break;
                    }
                }
                if (groupKey != null)
                {
                    break;
                }
            }

            List<Base> group = null;

            if (false == string.IsNullOrEmpty(objKey))
            {
                GameData.Objects.Remove(objKey);
            }

            // Unlike RemoveObject, the group entry stays in Groups even when this leaves its list
            // empty.
            if (false == string.IsNullOrEmpty(groupKey))
            {
                GameData.Groups.TryGetValue(groupKey, out group);
                group.Remove(obj);
            }
        }

        /// <summary>
        /// Objects.Add throws if the id is already present; a group list is created the first time
        /// its name appears.
        /// </summary>
        public static void AddObject(Base obj)
        {
            GameData.Objects.Add(obj.Id, obj);
            List<Base> group = null;
            if (false == GameData.Groups.TryGetValue(obj.Group, out group))
            {
                group = new List<Base>();
                GameData.Groups.Add(obj.Group, group);
            }
            group.Add(obj);
        }
        public static void RemoveObject(Base obj)
        {
            // this might happen, but we don't care
            GameData.Objects.Remove(obj.Id);
            List<Base> group = null;
            if (GameData.Groups.TryGetValue(obj.Group, out group))
            {
                group.Remove(obj);
                // Empty groups are dropped, so GetGroup returns null instead of an empty list once
                // the last member is gone.
                if (group.Count == 0)
                {
                    GameData.Groups.Remove(obj.Group);
                }
            }
        }
        /// <summary>
        /// Returns null for a null or empty id and for an unknown id.
        /// </summary>
        public static Base GetObject(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            Base item = null;

            GameData.Objects.TryGetValue(id, out item);

            return item;
        }
        /// <summary>
        /// Returns the live list stored in GameData, or null when no such group exists; changes to
        /// that list change the group.
        /// </summary>
        public static List<Base> GetGroup(string id)
        {
            List<Base> group = null;

            GameData.Groups.TryGetValue(id, out group);

            return group;
        }
        #endregion
        #region Wants
        /// <summary>
        /// Starts at the current count and steps up to the first free key. For example, with keys
        /// 0, 1 and 3 the count is 3, which is taken, so the want gets 4. Its triggers are indexed
        /// right after it is stored.
        /// </summary>
        public static void AddWant(Want want)
        {
            int wantId = CookBook.Wants.Count;
            while (CookBook.Wants.ContainsKey(wantId))
            {
                wantId++;
            }
            CookBook.Wants.Add(wantId, want);
            AddTriggers(wantId);
        }


        public static void RemoveWant(Want want)
        {
            // GetWantId returns 0 when the want is absent, so the stored entry is checked before
            // anything is removed.
            int wantId = GetWantId(want);
            Want stored = null;
            // The comparison is by reference, so only the exact stored instance is removed.
            if (false == CookBook.Wants.TryGetValue(wantId, out stored) || stored != want)
            {
                return;
            }
            RemoveTriggers(wantId);
            CookBook.Wants.Remove(wantId);
        }

        /// <summary>
        /// Reads the reverse index; returns null when the want id has no entry.
        /// </summary>
        public static List<string> GetTriggers(int wantId)
        {
            List<string> triggerNames = null;

            CookBook.ReverseTriggers.TryGetValue(wantId, out triggerNames);

            return triggerNames;
        }

        /// <summary>
        /// Returns an empty list when the id is not in Wants, so AddTriggers still works for an
        /// unknown id.
        /// </summary>
        private static List<string> GetParsedTriggers(int wantId)
        {
            List<string> result = new List<string>();

            Want want = null;

            if (CookBook.Wants.TryGetValue(wantId, out want))
            {
                result = Factory.GetParsedTriggersFromWant(want);
            }

            return result;
        }


        /// <summary>
        /// Linear scan by reference over all wants.
        /// </summary>
        public static int GetWantId(Want want)
        {
            int wantId = 0;
            foreach (var W in CookBook.Wants)
            {
                if (W.Value == want)
                {
                    wantId = W.Key;
                    break;
                }
            }
            return wantId;
        }

        /// <summary>
        /// Linear scan that skips wants with an empty Id and returns the first match, or null.
        /// </summary>
        public static Want GetWant(string id)
        {
            return CookBook.Wants.Values.ToList().Find((x) => (string.IsNullOrEmpty(x.Id) == false && x.Id == id));
        }

        // want must be in cookbook.wants
        public static Want GetWant(int wantId)
        {
            Want result = null;

            CookBook.Wants.TryGetValue(wantId, out result);

            return result;
        }

        /// <summary>
        /// Returns an empty list for an empty trigger; ids listed under the trigger that no longer
        /// have a want are skipped. The result is a new list, so callers may change it.
        /// </summary>
        public static List<Want> GetWants(string trigger)
        {
            List<Want> results = new List<Want>();

            List<int> wantIds = new List<int>();

            if (string.IsNullOrEmpty(trigger))
            {
                return results;
            }

            if (CookBook.Triggers.TryGetValue(trigger, out wantIds))
            {
                for (int I = wantIds.Count, i = 0; (i < I); i++)
                {
                    Want obj = null;

                    if (CookBook.Wants.TryGetValue(wantIds[i], out obj))
                    {
                        results.Add(obj);
                    }
                }
            }

            return results.ToList();
        }

        /// <summary>
        /// Adds the want id under each parsed trigger name in the forward index, then stores the
        /// name list in the reverse index; ReverseTriggers.Add throws if the id already has an
        /// entry.
        /// </summary>
        public static void AddTriggers(int wantId)
        {
            List<string> triggerNames = GetParsedTriggers(wantId);

            for (int i = 0; (i < triggerNames.Count); i++)
            {
                List<int> wants = null;
                if (false == CookBook.Triggers.TryGetValue(triggerNames[i], out wants))
                {
                    wants = new List<int>();
                    CookBook.Triggers.Add(triggerNames[i], wants);
                }
                wants.Add(wantId);
            }
            CookBook.ReverseTriggers.Add(wantId, triggerNames);
        }


        /// <summary>
        /// Returns without changes when the want has no recorded trigger names.
        /// </summary>
        public static void RemoveTriggers(int wantId)
        {
            List<string> triggerNames = GetTriggers(wantId);

            if (null == triggerNames || triggerNames.Count == 0)
            {
                return;
            }

            foreach (var name in triggerNames)
            {
                List<int> triggers = null;
                if (CookBook.Triggers.TryGetValue(name, out triggers))
                {
                    if (triggers.Contains(wantId))
                    {
                        triggers.Remove(wantId);

                        // Each id taken off a trigger is recorded once under that trigger's name,
                        // which is where the completed-want lookups get their data.
                        List<int> tempTriggers = null;
                        if (false == Instance.CompletedTriggers.TryGetValue(name, out tempTriggers))
                        {
                            tempTriggers = new List<int>();
                            Instance.CompletedTriggers.Add(name, tempTriggers);
                        }

                        if (false == tempTriggers.Contains(wantId))
                        {
                            tempTriggers.Add(wantId);
                        }
                    }

                    // A trigger with no wants left is removed entirely, so Triggers never keeps an
                    // empty list after this step.
                    if (triggers.Count == 0)
                    {
                        CookBook.Triggers.Remove(name);
                    }
                }

                CookBook.ReverseTriggers.Remove(wantId);

            }
        }
        #endregion

        #region CookBook

        #region Shop
        /// <summary>
        /// Dictionary.Add throws when a shop item with the same Id is already registered.
        /// </summary>
        public static void AddShopItem(ShopItem shopItem)
        {
            CookBook.ShopItems.Add(shopItem.Id, shopItem);
        }

        /// <summary>
        /// Returns null for an unknown id; a null id makes TryGetValue throw.
        /// </summary>
        public static ShopItem GetShopItem(string id)
        {
            ShopItem shopItem = null;
            CookBook.ShopItems.TryGetValue(id, out shopItem);

            return shopItem;
        }

        /// <summary>
        /// Returns a new list of all shop items, in dictionary order.
        /// </summary>
        public static List<ShopItem> GetShopItems()
        {
            return CookBook.ShopItems.Values.ToList();
        }

        #endregion



        #endregion

        /// <summary>
        /// Counts the wants still registered under a trigger; 0 for an empty or unknown id.
        /// </summary>
        public static int WantCount(string id)
        {
            return GetWants(id).Count;
        }


        // story

        #region Story

        public static bool AddStory(string id, Story story)
        {
            // Returns false and keeps the existing story when the id is already used.
            if (false == GameData.Stories.ContainsKey(id))
            {
                GameData.Stories.Add(id, story);
                return true;
            }

            return false;
        }

        public static bool RemoveStory(string id)
        {
            if (GameData.Stories.ContainsKey(id))
            {
                GameData.Stories.Remove(id);
                return true;
            }

            return false;
        }

        public static List<Story> GetStories()
        {
            if (GameData.Stories == null)
            {
                return new List<Story>();
            }

            // Returns stories sorted by ascending Progress; a null table gives an empty list.
            return GameData.Stories.Values.OrderBy(x => x.Progress).ToList();
        }

        public static int GetStoryCount()
        {
            if (GameData.Stories == null)
            {
                return 0;
            }

            return GameData.Stories.Count;
        }

        #endregion

        #region Icons
        /// <summary>
        /// Tries the flavored name first, then the plain id. For example, id "tree" with flavor
        /// "winter" looks up "tree_winter" and then "tree"; the miss is logged only when the plain
        /// id is absent too.
        /// </summary>
        public static Sprite FindIcon(string id, string flavor)
        {
            Sprite sprite = null;

            if (id == null)
            {
                return sprite;
            }

            if (false == string.IsNullOrEmpty(flavor))
            {
                string cookBook = string.Format("{0}_{1}", id, flavor);
                if (Instance.sprites.TryGetValue(cookBook, out sprite))
                {
                    return sprite;
                }
            }

            if (!Instance.sprites.TryGetValue(id, out sprite))
            {
                Log.log(instance, "missing icon: {0}", id);
            }

            return sprite;
        }

        /// <summary>
        /// A string argument is first treated as an object id; if no object has that id, the string
        /// itself is used as the icon id. Other arguments that are not a Base give null.
        /// </summary>
        public static Sprite GetIcon<T>(T obj)
        {
            Sprite sprite = null;

            Base B = null;

            if (obj is string)
            {
                B = GetObject(obj as string);
            }
            else
            {
                B = obj as Base;
            }

            // Only Person checks IconInfo for null; Location and Item read it directly. Objects of
            // any other Base type get no icon.
            if (B == null)
            {
                // base not found
                sprite = FindIcon(obj as string, Instance.flavor);
            }
            else if (B is Location)
            {
                Location location = B as Location;
                sprite = FindIcon(location.IconInfo.IconId, Instance.flavor);
            }
            else if (B is Item)
            {
                Item item = B as Item;
                sprite = FindIcon(item.IconInfo.IconId, Instance.flavor);
            }
            else if (B is Person)
            {
                Person person = B as Person;
                if (person.IconInfo != null)
                {
                    sprite = FindIcon(person.IconInfo.IconId, Instance.flavor);
                }
            }

            return sprite;
        }

        /// <summary>
        /// Skips null sprites and names already present, so the first sprite with a given name is
        /// kept.
        /// </summary>
        public static void AddIcons(List<Sprite> list)
        {
            for (int I = list.Count, i = 0; (i < I); i++)
            {
                if (list[i] == null)
                {
                    continue;
                }
                if (instance.sprites.ContainsKey(list[i].name))
                {
                    continue;
                }
                instance.sprites.Add(list[i].name, list[i]);
            }
        }

        #endregion

        /// <summary>
        /// A null object removes the selection for the group; a null object with no existing
        /// selection changes nothing.
        /// </summary>
        public static void SetSelected<T>(string groupId, T obj) where T : Base
        {
            if (obj == null && GameData.Selected.ContainsKey(groupId))
            {
                GameData.Selected.Remove(groupId);
            }
            else if (obj != null && GameData.Selected.ContainsKey(groupId))
            {
                GameData.Selected[groupId] = obj;
            }
            else if (obj != null)
            {
                GameData.Selected.Add(groupId, obj);
            }
        }

        /// <summary>
        /// Instance member, reached as Instance.CompletedTriggers; written by RemoveTriggers and
        /// cleared by the CookBook setter.
        /// </summary>
        public Dictionary<string, List<int>> CompletedTriggers
        {
            get
            {
                lock (completedTriggers)
                {
                    return completedTriggers;
                }
            }
            set
            {
                lock (completedTriggersLock)
                {
                    completedTriggers = value;
                }
            }
        }

        /// <summary>
        /// Averages over the "person" group, counting only people that are unsealed and vanilla.
        /// </summary>
        public static class PeopleHelper
        {
            private enum AvgValueType
            {
                Current,
                Max
            }

            #region Static Functions

            public static List<Person> VanillaPeople()
            {
                List<Person> people = new List<Person>();
                List<Person> peopleFromCollection = Collection.GetGroup<Person>("person").ToList();

                foreach (Person p in peopleFromCollection)
                {

                    // Sealed people are left out even when vanilla, so they affect none of the
                    // averages.
                    if (false == p.IsSealed() && p.IsVanilla())
                    {
                        people.Add(p);
                    }
                }

                return people;
            }

            public static float HpAvgMax()
            {
                return HpAvg(AvgValueType.Max);
            }

            public static float HpAvgCurrent()
            {
                return HpAvg(AvgValueType.Current);
            }

            public static float SkillAvgCurrent(SkillType type = SkillType.Total)
            {
                return SkillAvg(type, AvgValueType.Current);
            }

            public static float SkillAvgMax(SkillType type = SkillType.Total)
            {
                return SkillAvg(type, AvgValueType.Max);
            }
            /// <summary>
            /// Count is a float, so the division is in floating point; with no vanilla people it is
            /// 0/0, which gives NaN.
            /// </summary>
            private static float HpAvg(AvgValueType valueType)
            {
                List<Person> people = VanillaPeople();

                float total = 0;
                float count = 0;

                foreach (var person in people)
                {

                    switch (valueType)
                    {
                        case AvgValueType.Current:
                            total += person.Energy.Current;
                            break;
                        case AvgValueType.Max:
                            total += person.Energy.Max;
                            break;
                    }

                    count++;
                }

                return total / count;
            }

            /// <summary>
            /// Only people who have the skill are counted. For Current, the tool and hat modifiers
            /// of the same type are taken off, so the average excludes equipment: skill 12 with a
            /// tool +3 and a hat +2 counts as 7. Max is not adjusted.
            /// </summary>
            private static float SkillAvg(SkillType skillType, AvgValueType valueType)
            {
                List<Person> people = VanillaPeople();

                float total = 0;
                float count = 0;

                foreach (var person in people)
                {

                    Skill skill = person.FindSkill(skillType);
                    if (skill != null)
                    {
                        switch (valueType)
                        {
                            case AvgValueType.Current:
                                total += skill.Current;
                                if (person.Equipment != null)
                                {
                                    if (person.Equipment.Tool != null && person.Equipment.Tool.SkillModifiers != null)
                                    {
                                        foreach (var modifier in person.Equipment.Tool.SkillModifiers)
                                        {
                                            if (modifier.Type == skill.Type)
                                            {
                                                total -= modifier.Current;
                                            }
                                        }
                                    }
                                    if (person.Equipment.Hat != null && person.Equipment.Hat.SkillModifiers != null)
                                    {
                                        foreach (var modifier in person.Equipment.Hat.SkillModifiers)
                                        {
                                            if (modifier.Type == skill.Type)
                                            {
                                                total -= modifier.Current;
                                            }
                                        }
                                    }
                                }
                                break;
                            case AvgValueType.Max:
                                total += skill.Max;
                                break;
                        }

                        count++;
                    }
                }

                return total / count;
            }

            #endregion
        }
    }
}
