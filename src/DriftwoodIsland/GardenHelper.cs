/*
 * Builds the rewards of a garden card pack: random or mapped card descriptions (CardInfo) are
 * turned into birds added to the collection or into essence amounts credited to the essence
 * resource, and pooled views and delayed toasts are made to show them. A pack is usually made by
 * CreateCardPack, opened card by card with OpenCardFromStore (through OpenCardPackFromStore) or
 * OpenCardFromPlay, and then shown with GetCardView and ShowToasts. Every roll and reward amount
 * reads the one lazily created RewardSettings instance, so chances, multipliers and essence
 * amounts come from a single shared place.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DriftwoodIsland.Data;
using static DriftwoodIsland.Data.Collection;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public static class GardenHelper
    {                     
        /// <summary>
        /// Created on first read and the same instance is returned afterwards; every roll,
        /// multiplier and essence amount in this class reads it through this property.
        /// </summary>
        public static RewardSettings RewardSettings 
        { 
            get {
                if (_rewardSettings == null) {
                    _rewardSettings = new RewardSettings();
                }
                return _rewardSettings;
            }
        }
        private static RewardSettings _rewardSettings;

        /// <summary>
        /// Number of cards CreateCardPack puts in one pack.
        /// </summary>
        public const int CARD_PACK_COUNT = 3;
        
        #region Card Generation   

        /// <summary>
        /// Position i here is the rarity returned by RollRarity when the roll falls in the i-th
        /// slice of RewardSettings.rarityChances, so its order must match the order of those
        /// chances.
        /// </summary>
        private static List<RarityType> rarityTypes = new List<RarityType>(){
            RarityType.RARITY_COMMON,
            RarityType.RARITY_RARE,
            RarityType.RARITY_EPIC
        };

        /// <summary>
        /// Builds a new bird whose single strong skill is the given type, scaled by rarity; it
        /// returns null for None and Physique and does not add the bird to the collection, which
        /// the callers do.
        /// </summary>
        public static Bird GenerateBird(SkillType type, RarityType rarity) 
        {           
            // Both averages are read before the type checks, and the skill average is always taken
            // for BUILD, whatever type the bird gets.
            var hpAvgMax = PeopleHelper.HpAvgMax();
            var skillAvgMax = PeopleHelper.SkillAvgMax(SkillType.BUILD);

            if (type == SkillType.None) { return null; }
            if (type == SkillType.Physique) { return null; }
            
            // Starting energy is half the average maximum HP, floored, and only the BUILD case
            // below replaces it; with an average of 90 a bird of another type gets 45.
            var bird = new Bird() 
            {
                Type = type,
                Rarity = rarity,
                Id = "bird_" + Guid.NewGuid().ToString(),
                Group = "person",
                Lock = new Lock(),
                Charge = new Amount()
                {
                    Unlimited = false,
                    Max = 1,
                    RawCurrent = 1
                },
                DescriptionInfo = new DescriptionInfo()
                {
                    DescriptionId = 435
                },
                IconInfo = new IconInfo() 
                {
                    // Icon will be set in if/switch below
                },
                Energy = new Energy()
                {
                    Max = Mathf.Floor(hpAvgMax * 0.5f),
                    RawCurrent = Mathf.Floor(hpAvgMax * 0.5f)
                },
                LookInfo = null, // Do not generate look info
                Equipment = new Equipment() 
                {
                    CanEquipHat = false,
                    CanEquipTool = false
                },
                Generated = "bird",
                IsNew = true,
                Vanilla = false,
                Skills = new List<Skill>()
                {
                    new Skill() { Type = SkillType.FIGHT },
                    new Skill() { Type = SkillType.FORAGE },
                    new Skill() { Type = SkillType.EXPLORE },
                    new Skill() { Type = SkillType.BUILD }
                }
            };
            // Runs on the Lock assigned just above, so the new bird starts unlocked.
            bird.Unlock();

            // Chooses title text and icon per type; a type not listed keeps the title and icon
            // left by the initializer.
            switch(type) {
                case SkillType.FIGHT:
                    bird.DescriptionInfo.TitleId = 389;
                    bird.IconInfo.IconId = "bird_pigeon";
                    bird.IconInfo.GroupIconId = "bird_pigeon";
                    break;
                case SkillType.EXPLORE:
                    bird.DescriptionInfo.TitleId = 392;
                    bird.IconInfo.IconId = "bird_woodp";
                    bird.IconInfo.GroupIconId = "bird_woodp";       
                    break;
                case SkillType.FORAGE:
                    bird.DescriptionInfo.TitleId = 390;                 
                    bird.IconInfo.IconId = "bird_kiwi";
                    bird.IconInfo.GroupIconId = "bird_kiwi";                    
                    break;    
                case SkillType.BUILD:  
                    bird.DescriptionInfo.TitleId = 391;                       
                    bird.IconInfo.IconId = "bird_cock";
                    bird.IconInfo.GroupIconId = "bird_cock";
                    // Only the BUILD bird's energy depends on rarity: with an average of 90,
                    // common gives floor(72) = 72 and rare gives 90, in place of the default 45.
                    switch(rarity) {
                        case RarityType.RARITY_COMMON:
                            bird.Energy.Max = Mathf.Floor(hpAvgMax * 0.8f);
                            bird.Energy.RawCurrent = Mathf.Floor(hpAvgMax * 0.8f);
                            break;
                        case RarityType.RARITY_RARE:
                            bird.Energy.Max = Mathf.Floor(hpAvgMax);
                            bird.Energy.RawCurrent = Mathf.Floor(hpAvgMax);
                            break;
                        case RarityType.RARITY_EPIC:
                            bird.Energy.Max = Mathf.Floor(hpAvgMax * 1.4f);
                            bird.Energy.RawCurrent = Mathf.Floor(hpAvgMax * 1.4f);
                            break;
                    }
                    break;
            }

            // Caps every skill at the BUILD average times the multiplier stored for this rarity's
            // integer value, floored; a multiplier of 1.5 on an average of 40 gives 60.
            var skillMaximum = Mathf.Floor(skillAvgMax * RewardSettings.rarityMultipliers[(int)rarity]);
            
            // Every skill gets the same cap and may underflow; only the skill matching the bird's
            // type starts full, the others start at 1.
            foreach(var skill in bird.Skills) {
                if (type != skill.Type) {
                    skill.Underflow = true;
                    skill.Max = skillMaximum;
                    skill.RawCurrent = 1;
                }
                else if (type == skill.Type) {
                    skill.Underflow = true;
                    skill.Max = skillMaximum;
                    skill.RawCurrent = skillMaximum;
                }
            }           

            return bird;
        }

        /// <summary>
        /// Returns an essence modifier whose amount is the entry of essenceReward for the rarity
        /// (index 0 common, 1 rare, 2 epic); it changes nothing in the player's stock by itself.
        /// </summary>
        public static ItemModifier GenerateEssence(RarityType rarityType) 
        {
            var essMod = new ItemModifier()
            {
                Item = (Item)Collection.GetObject<Resource>("resource_essence")
            };
            // A rarity outside these three leaves Current at its default value.
            switch(rarityType) {
                case RarityType.RARITY_COMMON:
                    essMod.Current = RewardSettings.essenceReward[0];
                    break;
                case RarityType.RARITY_RARE:
                    essMod.Current = RewardSettings.essenceReward[1];
                    break;
                case RarityType.RARITY_EPIC:
                    essMod.Current = RewardSettings.essenceReward[2];
                    break;
            }
            return essMod;
        }
 
        #region Purchase    

        /// <summary>
        /// Opens every card of a bought pack, sums all essence cards into one amount and credits it
        /// with one Buy change, then returns the opened objects in pack order.
        /// </summary>
        public static List<object> OpenCardPackFromStore(List<CardInfo> booster, ItemModifier cost = null) 
        {
            var list = new List<object>();
            foreach(var boosterCard in booster) {               
                // Birds are added to the collection inside this call; essence is only built here
                // and credited below.
                list.Add(GardenHelper.OpenCardFromStore(boosterCard));              
            }            

            // The first essence modifier met becomes the running total, so after the loop that
            // object in the returned list holds the sum of all essence cards, while the later ones
            // keep their own amounts.
            ItemModifier essenceMod = null;
            foreach(var item in list) {
                var card = item as ItemModifier;
                if (card != null) {
                    if (essenceMod == null) {
                        essenceMod = card;
                    }
                    else {
                        essenceMod.Current += card.Current;
                    }
                }
            }
            // With no essence card in the pack nothing is credited and no analytics event is sent.
            if (essenceMod != null) {
                essenceMod.Item.Change(essenceMod.Add(), ResourceChangeType.Buy, "Essence from Card Pack Buy View", "Card Pack Buy View");
                // The economy event is logged only when a cost is passed; its text lists the cost
                // amount and item id followed by the essence amount rounded to an integer and the
                // essence item id, and its value is the rounded absolute cost.
                if (cost != null) {
                    AnalyticsManager.EconomyTransaction("Essence from Card Pack Buy View",
                        string.Format("{0} {1}, {2} {3} ", cost.Current, cost.Item.Id, Mathf.RoundToInt(essenceMod.Current), essenceMod.Item.Id),
                        Mathf.RoundToInt(Mathf.Abs(cost.Current)),
                        "Card Pack Buy View");
                }
            }
 
            return list;
        }

        /// <summary>
        /// Opens one bought card: a bird is created, added and selected in the people view, while
        /// essence is returned without being credited so OpenCardPackFromStore can sum it; other
        /// card types give null.
        /// </summary>
        public static object OpenCardFromStore(CardInfo cardInfo) 
        {
            switch(cardInfo.cardType) {
                case CardType.Bird:
                    var bird = GenerateBird(cardInfo.birdType, cardInfo.rarityType);
                    Collection.AddObject(bird);
                    // The unlock id joins the lowercased enum names, so a rare fight bird is
                    // logged as "rarity_rare_fight".
                    AnalyticsManager.SurvivorUnlock(string.Format("{0}_{1}", cardInfo.rarityType.ToString().ToLower(), cardInfo.birdType.ToString().ToLower()), "Card Pack Buy View");
                    // The view is refreshed after the bird is added so the selection that follows
                    // can find it in the group.
                    Game.PeopleView.Refresh();
                    Game.PeopleView.Group.Select(bird);
                    return bird;
                case CardType.Essence:
                    var essence = GenerateEssence(cardInfo.rarityType);
                    return essence;         
            }
            return null;
        }
        #endregion

        #region Play
        /// <summary>
        /// Opens one card won in the garden minigame; unlike the store path it credits essence at
        /// once, as a Gain, since no pack total is built here.
        /// </summary>
        public static object OpenCardFromPlay(CardInfo cardInfo)
        {
            switch(cardInfo.cardType) {
                case CardType.Bird:                  
                    var bird = GenerateBird(cardInfo.birdType, cardInfo.rarityType);
                    Collection.AddObject(bird);
                    AnalyticsManager.SurvivorUnlock(string.Format("{0}_{1}", cardInfo.rarityType.ToString().ToLower(), cardInfo.birdType.ToString().ToLower()), "Tinker Garden");
                    Game.PeopleView.Refresh();
                    Game.PeopleView.Group.Select(bird);
                    return bird;

                case CardType.Essence:
                    var essence = GenerateEssence(cardInfo.rarityType);
                    var ess = essence.Add();
                    essence.Item.Change(ess, ResourceChangeType.Gain, null, null);
                    // Logged with a value of 0, as this essence cost nothing.
                    AnalyticsManager.EconomyTransaction("Essence from TinkerGarden minigame",
                        string.Format("{0} {1} ", ess.current, essence.Item.Id),
                        0,
                        "Tinker Garden");
                    return essence;         
            }           
            return null;
        }
        #endregion

        /// <summary>
        /// Spawns the pooled view matching the card type under parent and binds the opened object
        /// to it; other card types give null.
        /// </summary>
        public static GameObject GetCardView(object target, CardInfo cardInfo, Transform parent) 
        {
            var go = (GameObject)null;
            switch(cardInfo.cardType) {
                case CardType.Bird:
                    // The target is cast with as, so an object of the wrong kind leaves the view's
                    // Model null.
                    var bird = target as Bird;
                    var birdview = PathologicalGames.PoolManager.Pools["views"].Spawn("PersonBirdView", parent).GetComponent<PersonBirdView>();
                    birdview.Model = bird;                    
                    go = birdview.gameObject;
                    break;

                case CardType.Essence:   
                    var ess = target as ItemModifier;
                    var essview = PathologicalGames.PoolManager.Pools["views"].Spawn("EssenceItemView", parent).GetComponent<EssenceItemView>();
                    essview.Model = ess;
                    // Essence views also get the card's rarity.
                    essview.Rarity = cardInfo.rarityType;
                    go = essview.gameObject;
                    break;
            }
            return go;
        }
        
        /// <summary>
        /// Queues one toast per card, each half a second after the previous: the third card (index
        /// 2) shows after 1 second.
        /// </summary>
        public static void ShowToasts(List<CardInfo> pack) 
        {
            for(int i = 0; i < pack.Count; i++) {
                ShowToast(pack[i], i * 0.5f);
            }
        }
        
        /// <summary>
        /// Picks a localized message for the card's type, bird type and rarity; any combination not
        /// listed leaves the message empty and no toast is shown.
        /// </summary>
        public static void ShowToast(CardInfo boosterCard, float delay = 0f) 
        {
            string msg = string.Empty;
            switch(boosterCard.cardType) {
                case CardType.Essence:
                    switch(boosterCard.rarityType) {
                        case RarityType.RARITY_COMMON:
                            msg = Localization.Get(485);
                            break;
                        case RarityType.RARITY_RARE:
                            msg = Localization.Get(486);
                            break;
                        case RarityType.RARITY_EPIC:
                            msg = Localization.Get(487);
                            break;
                    }
                    break;
                case CardType.Bird:
                    switch(boosterCard.birdType) {
                        case SkillType.FIGHT:
                            switch(boosterCard.rarityType) {
                                case RarityType.RARITY_COMMON:
                                    msg = Localization.Get(472);
                                    break;
                                case RarityType.RARITY_RARE:
                                    msg = Localization.Get(474);
                                    break;
                                case RarityType.RARITY_EPIC:
                                    msg = Localization.Get(475);
                                    break;
                            }
                            break;
                        case SkillType.FORAGE:
                            switch(boosterCard.rarityType) {
                                case RarityType.RARITY_COMMON:
                                    msg = Localization.Get(482);
                                    break;
                                case RarityType.RARITY_RARE:
                                    msg = Localization.Get(483);
                                    break;
                                case RarityType.RARITY_EPIC:
                                    msg = Localization.Get(484);
                                    break;
                            }
                            break;
                        case SkillType.EXPLORE:
                            switch(boosterCard.rarityType) {
                                case RarityType.RARITY_COMMON:
                                    msg = Localization.Get(476);
                                    break;
                                case RarityType.RARITY_RARE:
                                    msg = Localization.Get(477);
                                    break;
                                case RarityType.RARITY_EPIC:
                                    msg = Localization.Get(478);
                                    break;
                            }
                            break;
                        case SkillType.BUILD:
                            switch(boosterCard.rarityType) {
                                case RarityType.RARITY_COMMON:
                                    msg = Localization.Get(479);
                                    break;
                                case RarityType.RARITY_RARE:
                                    msg = Localization.Get(480);
                                    break;
                                case RarityType.RARITY_EPIC:
                                    msg = Localization.Get(481);
                                    break;
                            }
                            break;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(msg)) {
                // Each toast stays for 2.5 seconds after its delay.
                ToastView.AddToastMessageDelayed(msg, delay, 2.5f);
            }
        }

        /// <summary>
        /// Makes CARD_PACK_COUNT independent cards; fromPlay only picks which essence chance is
        /// used.
        /// </summary>
        public static List<CardInfo> CreateCardPack(bool fromPlay = true) 
        {
            var cards = new List<CardInfo>();
            for(int i = 0; i < CARD_PACK_COUNT; i++) {
                cards.Add(CreateCard(fromPlay));
            }
            return cards;
        }
        
        /// <summary>
        /// Rarity, card type and bird type are rolled separately, so an essence card still carries
        /// a rolled bird type, which the essence paths ignore.
        /// </summary>
        public static CardInfo CreateCard(bool fromPlay = true) 
        {
            return new CardInfo() 
            {
                rarityType = RollRarity(),
                cardType = RollCardType(fromPlay),
                birdType = RollBirdType()
            };          
        }
        
        private static CardType RollCardType(bool fromPlay = true)
        {         
            // The minigame and the store each have their own essence chance in RewardSettings.
            float essenceChance = fromPlay? RewardSettings.essenceChanceInPlay : RewardSettings.essenceChanceInPurchase;
            // A chance of 0.3 makes an essence card whenever the uniform roll is below 0.3, and a
            // bird card otherwise.
            return (CardType)(UnityEngine.Random.value < essenceChance ? (int)CardType.Essence : (int)CardType.Bird);
        }
        
        /// <summary>
        /// Walks the rarity chances as consecutive slices of the roll's range and returns the
        /// rarity whose slice holds the roll.
        /// </summary>
        private static RarityType RollRarity() 
        {
            var f = UnityEngine.Random.value;            
            float chance, currentChance = 0;
            for(int i = 0; i < RewardSettings.rarityChances.Count; i++) {
                chance = currentChance;                
                currentChance +=  RewardSettings.rarityChances[i];                       
                // With chances 0.6, 0.3 and 0.1 a roll of 0.75 misses the slice from 0 to 0.6 and
                // falls in the slice from 0.6 to 0.9, giving rare; a roll on a boundary goes to
                // the earlier slice because it is checked first.
                if (chance <= f && f <= currentChance) {                    
                    return rarityTypes[i];
                }
            }
            // Reached when the chances add up to less than the roll, and the rarity is then
            // common.
            return RarityType.RARITY_COMMON;
        }
        
        private static SkillType RollBirdType() 
        {
            var skillTypes = new List<SkillType>() 
            {
                SkillType.FIGHT,
                SkillType.EXPLORE,
                SkillType.FORAGE,
                SkillType.BUILD
            };
            // The integer Random.Range excludes its upper bound, so each of the four bird types
            // has the same chance.
            var index = UnityEngine.Random.Range(0, skillTypes.Count);
            return skillTypes[index];
        }
        
        #endregion

        #region Convert

        /// <summary>
        /// Turns a garden reward into a card: the reward's rarity maps one to one, essence gives an
        /// essence card with no bird type, and each bird reward gives a bird card with its skill
        /// (kiwi forage, pigeon fight, rooster build, woodpecker explore).
        /// </summary>
        public static CardInfo GetCard(TinkerIsland.Game.Garden.GardenRewardType type, TinkerIsland.Game.Garden.GardenRewardRarity rarity) 
        {
            // Values not matched below keep these defaults: a common essence card with no bird
            // type.
            var cardType = CardType.Essence;
            var rarityType = RarityType.RARITY_COMMON;
            var birdType = SkillType.None;

            switch(rarity) {
                case TinkerIsland.Game.Garden.GardenRewardRarity.COMMON:
                    rarityType = RarityType.RARITY_COMMON;
                    break;
                case TinkerIsland.Game.Garden.GardenRewardRarity.RARE:
                    rarityType = RarityType.RARITY_RARE;
                    break;
                case TinkerIsland.Game.Garden.GardenRewardRarity.EPIC:
                    rarityType = RarityType.RARITY_EPIC;
                    break;
            }

            switch(type) {
                case TinkerIsland.Game.Garden.GardenRewardType.ESSENCE:
                    cardType = CardType.Essence;
                    birdType = SkillType.None;
                    break;
                case TinkerIsland.Game.Garden.GardenRewardType.KIWI:
                    cardType = CardType.Bird;
                    birdType = SkillType.FORAGE;
                    break;
                case TinkerIsland.Game.Garden.GardenRewardType.PIGEON:
                    cardType = CardType.Bird;
                    birdType = SkillType.FIGHT;
                    break;
                case TinkerIsland.Game.Garden.GardenRewardType.ROOSTER:
                    cardType = CardType.Bird;
                    birdType = SkillType.BUILD;
                    break;
                case TinkerIsland.Game.Garden.GardenRewardType.WOODPECKER:
                    cardType = CardType.Bird;
                    birdType = SkillType.EXPLORE;
                    break;
            }

            return new CardInfo() {
                birdType = birdType,
                cardType = cardType,
                rarityType = rarityType
            };
        }

        /// <summary>
        /// Does the same mapping as the overload above for the winter garden's reward types and
        /// rarities.
        /// </summary>
        public static CardInfo GetCard(TinkerIsland.Game.GardenWinter.GardenRewardType type, TinkerIsland.Game.GardenWinter.GardenRewardRarity rarity) 
        {
            var cardType = CardType.Essence;
            var rarityType = RarityType.RARITY_COMMON;
            var birdType = SkillType.None;

            switch(rarity) {
                case TinkerIsland.Game.GardenWinter.GardenRewardRarity.COMMON:
                    rarityType = RarityType.RARITY_COMMON;
                    break;
                case TinkerIsland.Game.GardenWinter.GardenRewardRarity.RARE:
                    rarityType = RarityType.RARITY_RARE;
                    break;
                case TinkerIsland.Game.GardenWinter.GardenRewardRarity.EPIC:
                    rarityType = RarityType.RARITY_EPIC;
                    break;
            }

            switch(type) {
                case TinkerIsland.Game.GardenWinter.GardenRewardType.ESSENCE:
                    cardType = CardType.Essence;
                    birdType = SkillType.None;
                    break;
                case TinkerIsland.Game.GardenWinter.GardenRewardType.KIWI:
                    cardType = CardType.Bird;
                    birdType = SkillType.FORAGE;
                    break;
                case TinkerIsland.Game.GardenWinter.GardenRewardType.PIGEON:
                    cardType = CardType.Bird;
                    birdType = SkillType.FIGHT;
                    break;
                case TinkerIsland.Game.GardenWinter.GardenRewardType.ROOSTER:
                    cardType = CardType.Bird;
                    birdType = SkillType.BUILD;
                    break;
                case TinkerIsland.Game.GardenWinter.GardenRewardType.WOODPECKER:
                    cardType = CardType.Bird;
                    birdType = SkillType.EXPLORE;
                    break;
            }

            return new CardInfo() {
                birdType = birdType,
                cardType = cardType,
                rarityType = rarityType
            };
        }

        #endregion
    }
}
