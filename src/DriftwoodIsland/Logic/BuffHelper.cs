/*
 * Creates consumable buffs at runtime and stores them in Collection: skill-raising pearl buffs and
 * healing buffs. Each buff gets a Forage entry, and the building paths also add a Build tied to a
 * Want whose rules are written as XML. Costs and strengths come from game state: the level
 * argument for pearl costs, the food cap and a shop weight for heal costs, the average energy cap
 * of available persons for heal strength, and the highest BUILD skill for build amounts. Buff and
 * build ids join a prefix to a new GUID, and the forage and want ids are built from them so the
 * XML can name them. RegisterWant looks the pearl buff up in Collection, so the buff must be added
 * before it is called.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using System.Collections.Generic;

namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// Static, so every method works directly on the shared Collection and ShopManager.instance.
    /// </summary>
    public static class BuffHelper
    {
        // factors for the pearl buff building
        private const float F = 0.0010999525f;
        private const float E = 4;

        // the minimum required costs
        private const float MIN_COST_PEARL = 25;
        private const float MIN_COST_MEDICINE = 10;

        // id of the pearl buff
        public const string PEARL = "pearl";

        // maximum supported level
        public const int MAX_LEVEL = 100;

        // settings for building options
        private const int MIN_SKILL_GAIN = 1;
        private const int MAX_SKILL_GAIN = 3;
        /// <summary>
        /// Used as Ceil(x / 10) × 10, which rounds up to the next multiple of ten: 34.5 becomes 40,
        /// while 80 stays 80.
        /// </summary>
        private const float ROUND_FACTOR = 10;
        /// <summary>
        /// Build amounts are half the highest available BUILD skill, rounded up, so a skill of 7
        /// gives 4.
        /// </summary>
        private const float SKILL_CAP_MULTIPLIER = 0.5f;

        /// <summary>
        /// Heal strengths are fractions of the average energy maximum; for an average of 100, a
        /// potion heals 80 and a pill 30.
        /// </summary>
        private const float PILL_EFFECT_STRENGTH = 0.3f;
        private const float MEDICINE_EFFECT_STRENGTH = 0.6f;
        private const float POTION_EFFECT_STRENGTH = 0.8f;

        private const float PILL_RESOURCE_FACTOR = 0.05f;
        private const float MEDICINE_RESOURCE_FACTOR = 0.12f;
        private const float POTION_RESOURCE_FACTOR = 0.20f;

        private const float COST_FLUCTUATIONS = 0.2f;

        /// <summary>
        /// Food is the fallback resource and the base of heal costs; gem and essence are left out
        /// when a cost resource is picked at random.
        /// </summary>
        private const string RESOURCE_FOOD = "resource_food";
        private const string RESOURCE_GEM = "resource_gem";
        private const string RESOURCE_ESSENCE = "resource_essence";

        /// <summary>
        /// Duration for heal builds; pearl builds pass their own local seconds value instead.
        /// </summary>
        private const int BUILD_TIME_IN_SECONDS = 3;

        /// <summary>
        /// Pill, Medicine and Potion get a heal strength, an icon and a title in CreateHealBuff;
        /// PotionThree and PotionFive only change build cost, icon, order and the number of potions
        /// the want grants.
        /// </summary>
        public enum HealType
        {
            Pill, Medicine, Potion, PotionThree, PotionFive
        }

        /// <summary>
        /// Chooses the want by the build's Generated value: PEARL builds get a pearl want built
        /// from their stored buff, and any other value gets a heal want built from the build
        /// itself.
        /// </summary>
        public static void RegisterWant(Build build)
        {
            if (build.Generated == PEARL)
            {
                // get the pearl buff for the want
                string genId = build.Id.Replace("build_", string.Empty);
                Buff buff = Collection.GetObject<Buff>(genId);
                Want want = CreatePearlWant(buff);
                Collection.AddWant(want);
            }
            else
            {
                // register the want for the heal
                Want want = CreateHealWant(build);
                Collection.AddWant(want);
            }
        }

        /// <summary>
        /// Builds one pearl buff, its Build and Forage, adds all three to Collection and then
        /// registers the want; it does nothing if no cost resource is found.
        /// </summary>
        public static void GeneratePearlBuilding(int level)
        {
            // maximum level gain
            level = Mathf.Min(level, MAX_LEVEL);

            Resource random = GetRandomResource();

            if (random == null)
            {
                return;
            }

            // determine the cost of the random resource
            float cost = Mathf.Pow((float)level, E) * F;
            float weight = ShopManager.instance.GetResourceWeight(random);
            cost *= weight;
            cost = Mathf.Ceil(cost / ROUND_FACTOR) * ROUND_FACTOR;
            cost = Mathf.Max(MIN_COST_PEARL, cost);

            // randomize the skill gain
            int skillGain = UnityEngine.Random.Range(MIN_SKILL_GAIN, MAX_SKILL_GAIN);
            // The build amount uses the highest BUILD skill of available persons; with none
            // available it is 0.
            float amount = Mathf.Ceil(SkillCap() * SKILL_CAP_MULTIPLIER);

            int seconds = 3;
            List<SkillType> skillTypes = new List<SkillType>() { SkillType.BUILD, SkillType.EXPLORE, SkillType.FIGHT, SkillType.FORAGE };
            // Picks one of the four skill types with equal chance; the type decides the pearl's
            // icon and texts.
            SkillType randomType = skillTypes[UnityEngine.Random.Range(0, skillTypes.Count)];

            Buff pearlBuff = CreatePearlModel(level, randomType, skillGain);
            Build pearlBuild = CreatePearlBuild(level, pearlBuff, random, cost, amount, seconds);
            Forage forage = CreatePearlForage(pearlBuff);

            pearlBuild.Unlock();

            // store the pearl building for further usage in the game engine
            Collection.AddObject(pearlBuff);
            Collection.AddObject(pearlBuild);
            Collection.AddObject(forage);

            // register the want for the pearl
            RegisterWant(pearlBuild);
        }

        /// <summary>
        /// Picks at random among the resources that unsealed producing labors yield, leaving out
        /// gem and essence; it falls back to food when there are none.
        /// </summary>
        public static Resource GetRandomResource()
        {
            // Labors that are sealed or have no production are skipped, so only resources the
            // player can currently produce are picked.
            List<Labor> productions = Collection.GetGroup<Labor>("labor").FindAll(x => !x.IsSealed() && x.HasProduction() && x.ItemModifier.Item.Id != RESOURCE_GEM && x.ItemModifier.Item.Id != RESOURCE_ESSENCE);
            List<Resource> resources = productions.ConvertAll<Resource>(x => x.ItemModifier.Item as Resource);

            if(resources == null || resources.Count==0)
            {
                // With no producing labor left, food becomes the cost resource.
                return Collection.GetObject<Resource>(RESOURCE_FOOD);
            }

            return resources[UnityEngine.Random.Range(0, resources.Count)];
        }

        /// <summary>
        /// Builds the pearl buff with one SkillModifier set to skillGain; the skill type picks its
        /// icon and localized title and description.
        /// </summary>
        private static Buff CreatePearlModel(int level, SkillType skillType, int skillGain)
        {
            Buff pearlBuff = new Buff();

            // set the general object props
            pearlBuff.Generated = PEARL;
            pearlBuff.Lock = new Lock();
            pearlBuff.CreationTime = Hourglass.ProjectedNow;
            // The id comes from a new GUID, so every call gives a different id whatever level is
            // passed.
            pearlBuff.Id = GetPearlBuffId(level);
            pearlBuff.Group = "buff";
            pearlBuff.IsNew = true;
            pearlBuff.Memory = new List<string>();

            // set the item props
            pearlBuff.Amount = new Amount();
            pearlBuff.Amount.Unlimited = false;
            pearlBuff.Amount.Max = 0;
            pearlBuff.Amount.RawCurrent = 0;
            pearlBuff.Duration = new Duration();
            pearlBuff.Duration.Seconds = 0;

            // determine the skill type
            SkillModifier skillModifier = new SkillModifier();
            skillModifier.Type = skillType;
            skillModifier.Current = skillGain;

            // set up the buff
            pearlBuff.Modifiers = new List<Modifier>();
            pearlBuff.Modifiers.Add(skillModifier);

            string pearlIconId = string.Empty;

            // Each of the four skill types gets its own icon; a type not listed would keep the
            // empty id.
            switch (skillModifier.Type)
            {
                case SkillType.BUILD:
                    pearlIconId = "consumables_buffbeadyellow";
                    break;
                case SkillType.FORAGE:
                    pearlIconId = "consumables_buffbeadgreen";
                    break;
                case SkillType.EXPLORE:
                    pearlIconId = "consumables_buffbead_white";
                    break;
                case SkillType.FIGHT:
                    pearlIconId = "consumables_buffbeadorange";
                    break;
            }

            pearlBuff.IconInfo = new IconInfo();
            pearlBuff.IconInfo.IconId = pearlIconId;
            pearlBuff.IconInfo.GroupIconId = "icons_boost_min";

            pearlBuff.DescriptionInfo = new DescriptionInfo();

            int titleId = 0;
            int descriptionId = 0;

            switch (skillModifier.Type)
            {
                case SkillType.BUILD:
                    titleId = 142;
                    descriptionId = 147;
                    break;
                case SkillType.EXPLORE:
                    titleId = 143;
                    descriptionId = 148;
                    break;
                case SkillType.FIGHT:
                    titleId = 144;
                    descriptionId = 149;
                    break;
                case SkillType.FORAGE:
                    titleId = 145;
                    descriptionId = 150;
                    break;
            }

            pearlBuff.DescriptionInfo.Title = string.Format("{0}", Localization.Get(titleId));
            // The gain number is appended to the localized description, so a gain of 2 gives the
            // text followed by " 2".
            pearlBuff.DescriptionInfo.Description = string.Format("{0} {1}", Localization.Get(descriptionId), skillGain);
            return pearlBuff;
        }

        /// <summary>
        /// Builds the Build whose completion gives the pearl: one cost entry of the chosen
        /// resource, a build amount and duration, and a hidden BUFF tier at the given level.
        /// </summary>
        private static Build CreatePearlBuild(int level, Buff buff, Resource resource, float cost, float amount, int seconds)
        {
            Build pearlBuild = new Build();

            // set the general object props
            pearlBuild.Generated = buff.Generated;
            pearlBuild.Lock = new Lock();
            pearlBuild.CreationTime = Hourglass.ProjectedNow;
            // Deriving the id from the buff id lets RegisterWant and CreatePearlWant rebuild it by
            // string operations alone.
            pearlBuild.Id = GetPearlBuildId(buff.Id);
            pearlBuild.Group = "build";
            pearlBuild.IsNew = true;
            pearlBuild.Memory = new List<string>();

            pearlBuild.Amount = new Amount();
            pearlBuild.Amount.Unlimited = false;
            // Max holds the build amount that GeneratePearlBuilding works out from the BUILD skill
            // cap; progress starts at 0.
            pearlBuild.Amount.Max = amount;
            pearlBuild.Amount.RawCurrent = 0;
            pearlBuild.Duration = new Duration();
            pearlBuild.Duration.Seconds = seconds;
            pearlBuild.Cost = new List<ItemAmount>();
            pearlBuild.Parts = new List<ItemAmount>();

            ItemAmount itemAmount = new ItemAmount();
            itemAmount.Item = resource;
            itemAmount.Unlimited = false;
            // The single cost entry asks for cost units of the chosen resource.
            itemAmount.Max = cost;
            pearlBuild.Cost.Add(itemAmount);

            pearlBuild.IconInfo = new IconInfo();
            pearlBuild.IconInfo.IconId = buff.IconInfo.IconId;
            pearlBuild.IconInfo.GroupIconId = "build";
            pearlBuild.DescriptionInfo = buff.DescriptionInfo;

            // The tier is hidden and placed under BuildCategory.BUFF, with the level that was used
            // for costing.
            pearlBuild.Tier = new Tier();
            pearlBuild.Tier.Id = "build_pearl";
            pearlBuild.Tier.Visible = false;
            pearlBuild.Tier.Category = BuildCategory.BUFF;
            pearlBuild.Tier.Level = level;

            return pearlBuild;
        }

        /// <summary>
        /// Wraps the buff in an unlimited forage entry that yields exactly one of it, using the
        /// buff's icon and texts.
        /// </summary>
        private static Forage CreatePearlForage(Buff buff)
        {
            Forage forage = new Forage();

            // set the general object props
            forage.Generated = buff.Generated;
            forage.Lock = new Lock();
            forage.CreationTime = Hourglass.ProjectedNow;
            forage.Id = GetPearlForageId(buff.Id);
            forage.Group = "forage";
            forage.IsNew = true;
            forage.Memory = new List<string>();

            forage.Amount = new Amount();
            forage.Amount.Unlimited = true;
            forage.Duration = new Duration();
            forage.Duration.Seconds = 0;
            forage.IconInfo = buff.IconInfo;
            forage.DescriptionInfo = buff.DescriptionInfo;

            forage.ItemAmount = new ItemAmount();
            forage.ItemAmount.Item = buff;
            forage.ItemAmount.Max = 1;
            forage.ItemAmount.RawCurrent = 1;

            return forage;
        }

        /// <summary>
        /// Builds a want that holds one unit, with XML content tying the pearl build to the unlock
        /// of the pearl forage.
        /// </summary>
        private static Want CreatePearlWant(Buff buff)
        {
            Want pearlWant = new Want();

            // set the general object props
            pearlWant.Generated = buff.Generated;
            pearlWant.Lock = new Lock();
            pearlWant.CreationTime = Hourglass.ProjectedNow;
            pearlWant.Id = string.Format("want_pearl_{0}", buff.Id);
            pearlWant.Group = "want";
            pearlWant.IsNew = true;
            pearlWant.Memory = new List<string>();

            // now generate the recipe for the pearl
            pearlWant.Amount = new Amount();
            pearlWant.Amount.Max = 1;
            pearlWant.Amount.RawCurrent = 1;
            pearlWant.Amount.Min = 0;
            pearlWant.Amount.Unlimited = false;

            // The XML names the build id under trigger and under the locationBuilt check, and
            // lists the forage id under unlock in gain; both ids are rebuilt from the buff id by
            // the same helpers the build and forage used.
            string content = string.Format(
            @"<want id=""gain_{0}"">
				<trigger>
				<one id=""{1}""/>
				</trigger>
				<check>
				<locationBuilt>
				<one id=""{1}""/>
				</locationBuilt>
				</check>
				<gain>
				<unlock>
				<one id=""{2}"" />
				</unlock>
				</gain>
				</want>", buff.Id, GetPearlBuildId(buff.Id), GetPearlForageId(buff.Id));

            pearlWant.Content = content;
            return pearlWant;
        }

        /// <summary>
        /// Makes one heal Build for the given type, adds and unlocks it, then registers its heal
        /// want.
        /// </summary>
        public static void GeneratePotionBuilding(HealType type)
        {
            Build healBuild = CreateHealBuild(type);

            Collection.AddObject(healBuild);
            healBuild.Unlock();

            // register the want for the potion
            RegisterWant(healBuild);
        }

        /// <summary>
        /// Adds num pearl buffs with their forages straight to Collection without any Build, then
        /// refreshes the forage view once at the end.
        /// </summary>
        public static void GeneratePearls(int num = 1)
        {
            for (int i = 0; i < num; i++)
            {
                int seconds = 1;
                Resource random = GetRandomResource();

                if (random == null)
                {
                    // Returning here also skips the refresh, so pearls added in earlier passes
                    // show only on a later refresh.
                    return;
                }
                // randomize the skill gain
                int skillGain = UnityEngine.Random.Range(MIN_SKILL_GAIN, MAX_SKILL_GAIN);
                List<SkillType> skillTypes = new List<SkillType>() { SkillType.BUILD, SkillType.EXPLORE, SkillType.FIGHT, SkillType.FORAGE };
                SkillType randomType = skillTypes[UnityEngine.Random.Range(0, skillTypes.Count)];
                Buff pearlBuff = CreatePearlModel(seconds, randomType, skillGain);
                Forage forage = CreatePearlForage(pearlBuff);
                // store the pearl for further usage in the game engine
                Collection.AddObject(pearlBuff);
                Collection.AddObject(forage);
                // Here the forage is unlocked after it is added to Collection, with no want
                // involved.
                forage.Unlock();
            }

            // refresh the application
            Game.ForageView.Refresh();
        }

        /// <summary>
        /// Each pass goes through GenerateHeal, so the forage view is refreshed once per potion.
        /// </summary>
        public static void GeneratePotions(int num = 1)
        {
            for (int i = 0; i < num; i++)
            {
                GenerateHeal(BuffHelper.HealType.Potion);
            }
        }

        /// <summary>
        /// Adds amount potion buffs whose heal value is replaced by value, each with an unlocked
        /// forage; the forage view is not refreshed here.
        /// </summary>
        public static void GenerateBuyerPackPotion(int value, int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                var potionHealth = CreateHealBuff(BuffHelper.HealType.Potion, value);

                Collection.AddObject(potionHealth);
                var healForage = CreateHealForage(potionHealth);

                Collection.AddObject(healForage);

                healForage.Unlock();
            }
        }

        /// <summary>
        /// Adds one heal buff and its forage, unlocks the forage and refreshes the forage view.
        /// </summary>
        public static void GenerateHeal(BuffHelper.HealType type)
        {
            Buff healBuff = CreateHealBuff(type);
            Forage healForage = CreateHealForage(healBuff);

            Collection.AddObject(healBuff);
            Collection.AddObject(healForage);
            healForage.Unlock();

            // refresh the application
            Game.ForageView.Refresh();
        }

        /// <summary>
        /// Heal is the average energy maximum of available persons times the type's strength,
        /// rounded up to a multiple of ten; types other than Pill, Medicine and Potion keep
        /// strength 0 and heal 0.
        /// </summary>
        public static EnergyModifier GetHealEffect(HealType type)
        {
            float strength = 0.0f;

            switch (type)
            {
                case HealType.Pill:
                    strength = PILL_EFFECT_STRENGTH;
                    break;
                case HealType.Medicine:
                    strength = MEDICINE_EFFECT_STRENGTH;
                    break;
                case HealType.Potion:
                    strength = POTION_EFFECT_STRENGTH;
                    break;
            }

            // With an average of 115, a pill gives 34.5, rounded up to 40; with no available
            // persons the average is 0, so the heal is 0.
            float heal = AverageHP() * strength;
            heal = Mathf.Ceil(heal / ROUND_FACTOR) * ROUND_FACTOR;

            EnergyModifier energyModifier = new EnergyModifier();
            energyModifier.Current = heal;
            return energyModifier;
        }

        /// <summary>
        /// Cost is the food cap times a per-type factor, times the shop weight of a randomly chosen
        /// resource, rounded up to ten with a floor of 10; Pill and Medicine get factor 0 and so
        /// cost exactly 10.
        /// </summary>
        private static ItemAmount GetHealCost(HealType type)
        {
            float factor = 0.0f;

            switch (type)
            {
                case HealType.Potion:
                    factor = 0.24f;
                    break;
                case HealType.PotionThree:
                    factor = 0.22f;
                    break;
                case HealType.PotionFive:
                    factor = POTION_RESOURCE_FACTOR;
                    break;
            }

            // The resource is chosen by its own call here, apart from the one
            // GeneratePearlBuilding picks for pearls.
            Resource resource = GetRandomResource();
            // Worked case: food cap 500 and Potion factor 0.24 give 120, weight 1.5 gives 180,
            // which is already a multiple of ten.
            float cost = ResourceCap() * factor;
            float weight = ShopManager.instance.GetResourceWeight(resource);
            cost *= weight;
            cost = Mathf.Ceil(cost / ROUND_FACTOR) * ROUND_FACTOR;
            cost = Mathf.Max(MIN_COST_MEDICINE, cost);

            return new ItemAmount() { Item = resource, Unlimited = false, Max = cost, RawCurrent = 0 };
        }

        /// <summary>
        /// The type is not used; every heal build gets half the highest BUILD skill, rounded up, as
        /// its amount.
        /// </summary>
        private static Amount GetHealBuildAmount(HealType type)
        {
            return new Amount() { Unlimited = false, Max = Mathf.Ceil(SkillCap() * SKILL_CAP_MULTIPLIER), RawCurrent = 0 };
        }

        private static Buff CreateHealBuff(HealType type, float heal)
        {
            Buff healBuff = CreateHealBuff(type);
            // Index 0 holds the EnergyModifier from GetHealEffect, the only modifier
            // CreateHealBuff adds, so this replaces the computed heal.
            healBuff.Modifiers[0].Current = heal;
            return healBuff;
        }

        /// <summary>
        /// Builds a heal buff with one EnergyModifier; Generated holds the type name, which
        /// CreateHealWant later compares against.
        /// </summary>
        public static Buff CreateHealBuff(HealType type)
        {
            Buff healBuff = new Buff();

            // set the general object props
            healBuff.Generated = type.ToString();
            healBuff.Lock = new Lock();
            healBuff.CreationTime = Hourglass.ProjectedNow;
            // The type name and a new GUID make the id, such as "custom_Potion_<guid>".
            healBuff.Id = GetHealBuffId(type.ToString());
            healBuff.Group = "buff";
            healBuff.IsNew = true;
            healBuff.Memory = new List<string>();

            // set the item props
            healBuff.Amount = new Amount();
            healBuff.Amount.Unlimited = false;
            healBuff.Amount.Max = 0;
            healBuff.Amount.RawCurrent = 0;
            healBuff.Duration = new Duration();
            healBuff.Duration.Seconds = 0;

            // create the heal
            healBuff.Modifiers = new List<Modifier>();
            healBuff.Modifiers.Add(GetHealEffect(type));

            // Only Pill, Medicine and Potion get an icon here; the multi-potion types leave it
            // null.
            string bottleId = null;

            switch (type)
            {
                case HealType.Pill:
                    bottleId = "consumables_pill";
                    break;
                case HealType.Medicine:
                    bottleId = "consumables_medicine";
                    break;
                case HealType.Potion:
                    bottleId = "consumables_potion_red";
                    break;
            }

            healBuff.IconInfo = new IconInfo();
            healBuff.IconInfo.IconId = bottleId;
            healBuff.IconInfo.GroupIconId = "icons_boost_min";

            healBuff.DescriptionInfo = new DescriptionInfo();

            // Heal texts are stored as localization ids rather than formatted strings; every type
            // shares the same description id.
            int titleId = 0;
            int descriptionId = 656;

            switch (type)
            {
                case HealType.Medicine:
                    titleId = 151;
                    break;
                case HealType.Pill:
                    titleId = 153;
                    break;
                case HealType.Potion:
                    titleId = 154;
                    break;
            }

            healBuff.DescriptionInfo.TitleId = titleId;
            healBuff.DescriptionInfo.DescriptionId = descriptionId;
            return healBuff;
        }

        /// <summary>
        /// Builds a hidden HEALTH tier Build whose cost is one heal cost multiplied by how many
        /// potions the type grants, capped by the chosen resource's own maximum.
        /// </summary>
        private static Build CreateHealBuild(HealType type)
        {
            Build healBuild = new Build();

            // set the general object props
            healBuild.Generated = type.ToString();
            healBuild.Lock = new Lock();
            healBuild.CreationTime = Hourglass.ProjectedNow;
            // The id keeps the type name, so CreateHealWant can turn it into a want id by
            // replacing "build".
            healBuild.Id = GetHealBuildId(type);
            healBuild.Group = "build";
            healBuild.IsNew = true;
            healBuild.Memory = new List<string>();

            healBuild.Amount = GetHealBuildAmount(type);
            healBuild.Duration = new Duration();
            healBuild.Duration.Seconds = BUILD_TIME_IN_SECONDS;
            healBuild.Cost = new List<ItemAmount>();
            healBuild.Parts = new List<ItemAmount>();

            healBuild.Tier = new Tier();
            healBuild.Tier.Id = "build_heal";
            healBuild.Tier.Visible = false;
            healBuild.Tier.Category = BuildCategory.HEALTH;
            healBuild.Tier.Level = 1;

            // Unmultiplied cost for this type; the switch below sets how many potions it stands
            // for.
            ItemAmount itemAmount = GetHealCost(type);
            int amount = 1;

            string bottleId = null;

            int titleId = 0;
            int descriptionId = 656;

            // Order sorts the variants one, three and five; Pill and Medicine keep amount 1 and no
            // icon or title.
            switch (type)
            {
                case HealType.Potion:
                    bottleId = "consumables_potion_red";
                    titleId = 154;
                    healBuild.Tier.Order = 1;
                    break;
                case HealType.PotionThree:
                    bottleId = "potion_3";
                    healBuild.Tier.Order = 2;
                    titleId = 655;
                    amount = 3;
                    break;
                case HealType.PotionFive:
                    bottleId = "potion_5";
                    healBuild.Tier.Order = 3;
                    titleId = 657;
                    amount = 5;
                    break;
            }

            // Worked case: a PotionThree cost of 110 becomes 330, and if the chosen resource can
            // hold at most 300, the cost is 300.
            itemAmount.Max = Mathf.Min(itemAmount.Max * amount, itemAmount.Item.Amount.Max);
            healBuild.Cost.Add(itemAmount);

            healBuild.IconInfo = new IconInfo();
            healBuild.IconInfo.IconId = bottleId;
            healBuild.IconInfo.GroupIconId = "build";

            healBuild.DescriptionInfo = new DescriptionInfo();
            healBuild.DescriptionInfo.TitleId = titleId;
            healBuild.DescriptionInfo.DescriptionId = descriptionId;
            return healBuild;
        }

        /// <summary>
        /// Same shape as the pearl forage: unlimited, yielding exactly one of the heal buff, using
        /// its icon and texts.
        /// </summary>
        private static Forage CreateHealForage(Buff buff)
        {
            Forage forage = new Forage();

            // set the general object props
            forage.Generated = buff.Generated;
            forage.Lock = new Lock();
            forage.CreationTime = Hourglass.ProjectedNow;
            forage.Id = GetHealForageId(buff.Id);
            forage.Group = "forage";
            forage.IsNew = true;
            forage.Memory = new List<string>();

            forage.Amount = new Amount();
            forage.Amount.Unlimited = true;
            forage.Duration = new Duration();
            forage.Duration.Seconds = 0;
            forage.IconInfo = buff.IconInfo;
            forage.DescriptionInfo = buff.DescriptionInfo;

            forage.ItemAmount = new ItemAmount();
            forage.ItemAmount.Item = buff;
            forage.ItemAmount.Max = 1;
            forage.ItemAmount.RawCurrent = 1;

            return forage;
        }

        /// <summary>
        /// Builds a want holding one unit whose XML grants potions when the given build is built;
        /// the number follows the build's type.
        /// </summary>
        private static Want CreateHealWant(Build build)
        {
            Want healWant = new Want();

            // set the general object props
            healWant.Generated = build.Generated;
            healWant.Lock = new Lock();
            healWant.CreationTime = Hourglass.ProjectedNow;
            // A build id of "build_PotionFive_<guid>" becomes "want_PotionFive_<guid>".
            healWant.Id = build.Id.Replace("build", "want");
            healWant.Group = "want";
            healWant.IsNew = true;
            healWant.Memory = new List<string>();

            // now generate the recipe for the heal
            healWant.Amount = new Amount();
            healWant.Amount.Max = 1;
            healWant.Amount.RawCurrent = 1;
            healWant.Amount.Min = 0;
            healWant.Amount.Unlimited = false;

            // Generated holds the HealType name, so matching it gives 1, 3 or 5 potions; any other
            // value keeps 1.
            int amount = 1;
            if (healWant.Generated == HealType.Potion.ToString())
            {
                amount = 1;
            }

            if (healWant.Generated == HealType.PotionThree.ToString())
            {
                amount = 3;
            }

            if (healWant.Generated == HealType.PotionFive.ToString())
            {
                amount = 5;
            }
            // The build id is used for the want id, the trigger and the locationBuilt check alike,
            // and the gain grants amount potions.
            string content = string.Format(
@"<want id=""gain_{0}"">
				<trigger>
				<one id=""{0}""/>
				</trigger>
				<check>
				<locationBuilt>
				<one id=""{0}""/>
				</locationBuilt>
				</check>
				<gain>
				<potions num=""{1}""/>
				</gain>
				</want>", build.Id, amount);

            healWant.Content = content;
            return healWant;
        }

        /// <summary>
        /// A new GUID makes each pearl buff id unique, so two pearls of the same level never share
        /// an id.
        /// </summary>
        public static string GetPearlBuffId(int level)
        {
            return string.Format("custom_pearl_buff_{0}", System.Guid.NewGuid());
        }

        /// <summary>
        /// Deterministic, so the same buff id always gives the same build id, which RegisterWant
        /// relies on when it strips "build_".
        /// </summary>
        public static string GetPearlBuildId(string id)
        {
            return string.Format("build_{0}", id);
        }

        public static string GetPearlForageId(string id)
        {
            return string.Format("forage_{0}", id);
        }

        /// <summary>
        /// Gives the same string as GetHealWantId for the same input.
        /// </summary>
        public static string GetPearlWantId(string id)
        {
            return string.Format("want_heal_{0}", id);
        }

        /// <summary>
        /// Unique per call because of the GUID; the type name is kept readable in front of it.
        /// </summary>
        public static string GetHealBuffId(string type)
        {
            return string.Format("custom_{0}_{1}", type, System.Guid.NewGuid());
        }

        /// <summary>
        /// Unique per call; the type name comes right after "build_".
        /// </summary>
        public static string GetHealBuildId(HealType type)
        {
            return string.Format("build_{0}_{1}", type.ToString(), System.Guid.NewGuid());
        }

        public static string GetHealForageId(string id)
        {
            return string.Format("forage_{0}", id);
        }

        public static string GetHealWantId(string id)
        {
            return string.Format("want_heal_{0}", id);
        }

        /// <summary>
        /// Mean energy maximum of available persons that are neither Mech nor Bird; 0 when none
        /// qualify.
        /// </summary>
        private static float AverageHP()
        {
            List<Person> persons = Collection.GetGroup<Person>("person");
            // Only available persons count, so the heal strength follows whoever the player can
            // use right now.
            persons = persons.FindAll(obj => !(obj is Mech) && !(obj is Bird) && obj.IsAvailable());
            float avg = 0;
            int i = 0;

            foreach (Person person in persons)
            {
                avg += person.Energy.Max;
                i++;
            }

            // The count check keeps an empty group from dividing zero by zero, and returns 0
            // instead.
            if (i > 0)
            {
                avg /= i;
            }
            return avg;
        }

        /// <summary>
        /// The food resource's maximum is the base for every heal cost.
        /// </summary>
        private static float ResourceCap()
        {
            return Collection.GetObject<Resource>(RESOURCE_FOOD).Amount.Max;
        }

        /// <summary>
        /// Highest BUILD skill maximum among available non-Mech, non-Bird persons, or 0 if there
        /// are none.
        /// </summary>
        private static float SkillCap()
        {
            float maxSkill = 0.0f;
            List<Person> persons = Collection.GetGroup<Person>("person");
            persons = persons.FindAll(obj => !(obj is Mech) && !(obj is Bird) && obj.IsAvailable());

            foreach (Person person in persons)
            {
                maxSkill = Mathf.Max(person.MaxSkill(SkillType.BUILD), maxSkill);
            }

            return maxSkill;
        }
    }
}
