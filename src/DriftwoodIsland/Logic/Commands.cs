/*
 * Static game commands that apply the results of finished work, rehab, upgrades and searches.
 * BeforeWork dispatches an assignment by the type of its location to the matching Work* method.
 * Most of those add each person's skill output to the location's amount and end in AfterWork,
 * which triggers wants, spends a charge per person and removes people whose charges run out. The
 * static Origin is shared state: BeforeWork overwrites it, and TriggerWants swaps it for the
 * duration of one call and then restores it. UI updates are either queued on AnimationSequence or
 * applied at once, depending on the branch and on UseAnimation.
 */
using DriftwoodIsland.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
    public static class Commands
    {
        /// <summary>
        /// Upper bound on a rehab countdown in milliseconds: 8 × 60 × 60 × 1000 = 28,800,000, which
        /// is eight hours.
        /// </summary>
        const double MAX_REHAB_TIME = 8 * 60 * 60 * 1000;
        /// <summary>
        /// Fraction of a person's maximum energy restored by one rehab; for example, a Max of 100
        /// gives +85.
        /// </summary>
        const float ENERGY_GAIN_PERCENT = 0.85f;

        /// <summary>
        /// When false, WorkBuild refreshes the camp, closes to main and refreshes the build view
        /// directly, instead of queuing those steps on AnimationSequence.
        /// </summary>
        static bool _useAnimation = true;
        /// <summary>
        /// Written by BeforeWork, and by TriggerWants for the length of one call; within
        /// TriggerWants the parameter of the same name hides this field, so the field is reached
        /// only through the Origin property there.
        /// </summary>
        static Base origin;
        public static Base Origin
        {
            get
            {
                return origin;
            }
            set
            {
                origin = value;
            }
        }
        public static bool UseAnimation
        {
            get
            {
                return _useAnimation;
            }
            set
            {
                _useAnimation = value;
            }
        }

        /// <summary>
        /// Starts a rehab for a person, looked up by the id "&lt;person id&gt;_rehab". With no such
        /// rehab, the person is removed only if they use charges and have none left; nothing else
        /// happens. Otherwise any assignment that fails Work.Verify is cancelled, and the duration
        /// is the base rehab duration times a world-wide death counter, capped at MAX_REHAB_TIME.
        /// For example, a 30-minute base on the third death gives 90 minutes, and on the twentieth
        /// gives 600 minutes, clamped to 480.
        /// </summary>
        public static void Rehabilitate(Person person)
        {
            Rehab rehab = Collection.GetObject<Rehab>(person.Id + "_rehab");
            if(rehab == null)
            {
                if(person.HasCharges() && person.Charge.IsEmpty())
                {
                    Collection.RemoveObject(person);
                    Game.PeopleView.Refresh();
                }
                return;
            }
            rehab.Unlock();
            if (rehab.IsOccupied() && !Work.Verify(rehab))
            {
                Work.Cancel(rehab.Assignment);
            }
            double milliseconds;
            // The counter is global and only ever incremented here, so each rehab started lasts
            // longer than the one before until the cap is reached. The rehab keeps its own copy of
            // the value.
            Collection.GameData.World.RehabEffect.DeathCounter ++;
            rehab.DeathCounter = Collection.GameData.World.RehabEffect.DeathCounter;
            // Countdown() with no argument reads the base duration; the overload that takes a
            // TimeSpan below is the one that sets the rehab's own countdown.
            TimeSpan duration = Collection.GameData.World.RehabEffect.Duration.Countdown();
            milliseconds = duration.TotalMilliseconds;
            milliseconds *= rehab.DeathCounter;
            milliseconds = Math.Min(milliseconds, MAX_REHAB_TIME);
            rehab.Duration.Countdown(TimeSpan.FromMilliseconds(milliseconds));
            // The person is added to the rehab and the work is sent only after the duration is
            // set, so the assignment starts with the scaled duration.
            Work.Add(rehab, person);
            Work.Send(rehab); 
            Game.RehabView.Refresh();
            AnalyticsManager.SendEvent("death", new Dictionary<string, object>() { { "survivor_id", person.Id }, { "enemy_id", "NA" } });
        }
        /// <summary>
        /// Has an effect only while the person is healing; in that case their current assignment is
        /// rushed, otherwise the call does nothing.
        /// </summary>
        public static void Heal(Person person)
        {
            if(person.IsHealing())
            {
                Work.Rush(person.Assignment);
            }
        }
        /// <summary>
        /// Removes the triggers of every want in the cookbook that reports it can be removed; the
        /// dictionary key is what is passed to RemoveTriggers.
        /// </summary>
        public static void CleanUpWants()
        {
            foreach(KeyValuePair<int, Want> pair in Collection.CookBook.Wants)
            {
                if(pair.Value.CanRemove())
                {
                    Collection.RemoveTriggers(pair.Key);
                }
            }
        }
        /// <summary>
        /// Runs every want registered for the id. All of them are checked first, and only then are
        /// the gains of those that can trigger applied, so one want's gain cannot change whether
        /// another triggers in the same call. Removable wants are cleaned up afterwards and Origin
        /// is restored, so nested calls (AfterWork calls this with each person as origin) leave
        /// Origin as it was. With no wants registered, nothing is gained, but cleanup and the
        /// restore still run.
        /// </summary>
        public static void TriggerWants(string id, Base origin = null)
        {
            Base tmpOrigin = Origin;
            if(origin != null)
            {
                Origin = origin;
            }
            List<Want> wants = Collection.GetWants(id);
            List<TriggeredWant> triggeredWants = new List<TriggeredWant>();
            if(wants != null)
            {
                for(int i = 0; i < wants.Count; i++)
                {
                    CheckInfo checkInfo = TriggerWant(wants[i]);
                    if(checkInfo.canTrigger)
                    {
                        triggeredWants.Add(new TriggeredWant { want = wants[i], checkInfo = checkInfo });
                    }
                }
            }
            // Lowest progress is applied first. OrderBy is a stable sort, so wants with equal
            // progress keep their registration order.
            triggeredWants = triggeredWants.OrderBy(x => x.checkInfo.progress).ToList();
            foreach(TriggeredWant triggeredWant in triggeredWants)
            {
                Gain.Parse(triggeredWant);
            }
            CleanUpWants();
            Origin = tmpOrigin;
        }
        /// <summary>
        /// Checks a single want. A removable want reports canTrigger false with progress 1 and is
        /// not parsed. A want that can trigger has its Amount lowered by one here, during the check
        /// phase, before its gain is applied by the caller.
        /// </summary>
        public static CheckInfo TriggerWant(Want want)
        {
            if(want.CanRemove())
            {
                return new CheckInfo { canTrigger = false, progress = 1 };
            }
            CheckInfo checkInfo = Check.Parse(want.Content);
            if(checkInfo.canTrigger)
            {
                Change change = new Change { current = -1 };
                want.Amount.Change(change);
            }
            return checkInfo;
        }
        public static void TriggerWants(Base obj, Base origin = null)
        {
            TriggerWants(obj.Id, origin);
        }
        /// <summary>
        /// Does nothing without a location or with no people. Origin is set to the location and is
        /// not restored afterwards. A location with stories only publishes those stories and does
        /// no other work. Otherwise the first matching type among Explore, Forage, Build, Rehab and
        /// Labor is handled. PERFORM_TASK is raised only for the first three.
        /// </summary>
        public static void BeforeWork(Assignment assignment)
        {
            if(assignment.Location == null)
            {
                return;
            }
            if(assignment.People == null || assignment.People.Count == 0)
            {
                return;
            }
            Origin = assignment.Location;
            if(assignment.Location.HasStories())
            {
                for(int i = 0; i < assignment.Location.Stories.Count; i++)
                {
                    assignment.Location.Stories[i].Location = assignment.Location;
                    // Each story receives its own copy of the people list, so later changes to the
                    // assignment's list do not alter it.
                    assignment.Location.Stories[i].People = assignment.People.ToList();
                    Collection.AddStory(assignment.Location.Stories[i].Id, assignment.Location.Stories[i]);
                }
                return;
            }
            Explore explore = assignment.Location as Explore;
            if(explore != null)
            {
                WorkExplore(explore, assignment.People);
                AchievementManager.TriggerEvent(EventTrigger.PERFORM_TASK, null);
                return;
            }
            Forage forage = assignment.Location as Forage;
            if(forage != null)
            {
                WorkForage(forage, assignment.People);
                AchievementManager.TriggerEvent(EventTrigger.PERFORM_TASK, null);
                return;
            }
            Build build = assignment.Location as Build;
            if(build != null)
            {
                WorkBuild(build, assignment.People);
                AchievementManager.TriggerEvent(EventTrigger.PERFORM_TASK, null);
                return;
            }
            Rehab rehab = assignment.Location as Rehab;
            if(rehab != null)
            {
                WorkRehab(rehab, assignment.People);
                return;
            }
            Labor labor = assignment.Location as Labor;
            if(labor != null)
            {
                WorkLabor(assignment);
                return;
            }
        }
        /// <summary>
        /// Shared ending of most work types. Wants on the location run first, then each person,
        /// from last to first, spends a charge and is recalculated. Wants are then run with that
        /// person as origin, and the person is removed from the collection once their charges are
        /// empty. People are removed from the collection only; the list passed in keeps them.
        /// </summary>
        static void AfterWork(Location location, List<Person> people)
        {
            TriggerWants(location);
            List<Person> deadPeople = new List<Person>();

            for(int i = people.Count - 1; i >= 0; i--)
            { 
                people[i].UseCharge();
                people[i].Calculate();
                TriggerWants(people[i], people[i]);
                if(people[i].HasCharges() && people[i].Charge.IsEmpty())
                {
                    Collection.RemoveObject(people[i]);
                    deadPeople.Add(people[i]);
                }
            }
            if(deadPeople.Count > 0)
            {
                Game.PeopleView.Refresh();
            }
            deadPeople.Clear();
            Game.PeopleView.Refresh();
            Game.LaborView.Refresh();
        }
        /// <summary>
        /// Labor has no AfterWork step: no charges are spent and no wants are triggered. Output is
        /// computed for the assignment's start-to-end interval and added to the produced item as a
        /// gain.
        /// </summary>
        static void WorkLabor(Assignment assignment)
        {
            Labor labor = assignment.Location as Labor;
            if(!labor.HasProduction())
            {
                return;
            }
            ItemModifier modifier = labor.Production(assignment.Start, assignment.End);
            labor.ItemModifier.Item.Change(modifier.Add(), ResourceChangeType.Gain, null, null);
            // A locked item is unlocked only once the gain has left its amount non-empty.
            if(labor.ItemModifier.Item.IsLocked() && !labor.ItemModifier.Item.Amount.IsEmpty())
            {
                labor.ItemModifier.Item.Unlock();
            }

            Game.ResourcesView.Refresh(labor.ItemModifier.Item as Resource);
        }
        /// <summary>
        /// Every person gets 85% of their own maximum energy, so a person with Max 40 gains 34.
        /// After AfterWork the rehab is locked again; Rehabilitate is where it is unlocked.
        /// </summary>
        static void WorkRehab(Rehab location, List<Person> people)
        {
            for(int i = 0; i < people.Count; i++)
            {
                EnergyModifier modifier = new EnergyModifier();
                float value = ENERGY_GAIN_PERCENT * people[i].Energy.Max;
                modifier.Current += value;
                people[i].Add(modifier);
                AnalyticsManager.SendEvent("heal", new Dictionary<string, object>() { {"survivor_id", people[i].Id} });
            }
            AfterWork(location, people);
            location.Lock();
            Game.RehabView.PlaySoundComplete();
            AnimationSequence.Add(Game.RehabView.RefreshDelay());
        }
        /// <summary>
        /// Each person's EXPLORE work is added to the location amount before AfterWork runs. In
        /// search mode a search is rolled while parts remain; after it, the search is pinned to 1
        /// of 1 and made limited once no parts are left, or else every search cost is reset to
        /// zero. A discover phase whose amount is full is completed and switched to search mode.
        /// </summary>
        static void WorkExplore(Explore location, List<Person> people)
        {
            for(int i = 0; i < people.Count; i++)
            {
                location.Amount.Change(people[i].FindSkill(SkillType.EXPLORE).Work());
            }
            AfterWork(location, people);
            if(location.IsSearch())
            {
                if(location.HasAvailableParts())
                {
                    Search(location, people);
                }
                if(!location.HasAvailableParts())
                {
                    location.Search.Amount.RawCurrent = 1;
                    location.Search.Amount.Max = 1;
                    location.Search.Amount.Unlimited = false;
                }
                else if(location.Search.Cost != null && location.Search.Cost.Count > 0)
                {
                    foreach(ItemAmount partAmount in location.Search.Cost)
                    {
                        partAmount.RawCurrent = 0;
                    }
                }
            }
            if(location.HasDiscover() && location.IsDiscover() && location.HasSearch() && location.Discover.Amount.IsFull())
            {
                AchievementManager.TriggerEvent(EventTrigger.COMPLETE_EXPLORE, location.Id, 1, true);
                // Locations with a Generated value are reported under the fixed id
                // "explore_friend" rather than their own id.
                AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : "explore_friend", "explore_discover", "explore discovered", 0);
                location.ChangeFromDiscoverToSearch();
            }
            Game.ExploreView.PlaySoundComplete();
            AnimationSequence.Add(Game.ExploreView.RefreshDelay());
        }
        /// <summary>
        /// After FORAGE work is added, exactly one branch follows: a location with consumables is
        /// consumed, a full amount is collected, and anything else only gets AfterWork. All three
        /// reach AfterWork, except when WorkConsume returns early on an empty item amount.
        /// </summary>
        static void WorkForage(Forage location, List<Person> people)
        {
            for(int i = 0; i < people.Count; i++)
            {
                Change change = people[i].FindSkill(SkillType.FORAGE).Work();
                location.Amount.Change(change);
            }
            if(location.HasConsumables())
            {
                WorkConsume(location, people);
            }
            else if(location.Amount.IsFull())
            {
                WorkCollect(location, people);
            }
            else
            {
                AfterWork(location, people);
            }
            Game.ForageView.PlaySoundComplete();
            AnimationSequence.Add(Game.ForageView.RefreshDelay(.1f));
        }
        /// <summary>
        /// Pays out a full forage location. The location's item amount is changed by a value built
        /// from the inverse of its own particle. The Change returned by that call is what gets
        /// credited to the item as a gain. The rest queues the return to main, selection, focus,
        /// the icon flight and the burn-and-close animation, and then runs AfterWork.
        /// </summary>
        public static void WorkCollect(Forage location, List<Person> people)
        {
            Change change = new Change();
            change.current = location.ItemAmount.ToParticle().Inverse.current;
            Change gain = location.ItemAmount.Change(change);
            if(location.ItemAmount != null)
            {
                if(location.ItemAmount.Item != null)
                {
                    Log.log(location, "Location item amount: {0} {1}", location.ItemAmount.Current, location.ItemAmount.Item.Id);
                }
                else
                {
                    Log.log(location, "No item on {0}", location.Id);
                }
            }
            else
            {
                Log.log(location, "No item amount on {0}", location.Id);
            }
            location.ItemAmount.Item.Change(gain, ResourceChangeType.Gain, null, null);
            if(!location.ItemAmount.Item.Amount.IsEmpty() && location.ItemAmount.Item.IsLocked())
            {
                location.ItemAmount.Item.Unlock();
            }
            AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : location.Generated, "forage", "forage complete", 0);
            AnimationSequence.Add(Game.CloseToMain());
            AnimationSequence.Add(Game.ForageView.SelectDelay(location));
            AnimationSequence.Add(Game.ForageView.FocusDelay(location));
            AnimationSequence.Add(Game.ForageView.HandleView.RefreshDelay(0, .5f));

            ResourceView view = Game.ResourcesView.GetView(location.ItemAmount.Item as Resource);
            // The icon flight is queued only when the resource has a view with an animation
            // target; the other queued steps run either way.
            if (view != null && view.AnimationTarget != null)
                AnimationSequence.AnimateIcon(location.ItemAmount.Item.IconInfo.IconId, Game.ForageView.HandleView.AnimationTarget, view.AnimationTarget);

            AnimationSequence.Add(Game.ForageView.BurnDelay(0, 0, .4f));
            AnimationSequence.Add(Game.ForageView.CloseHandleForBurn(0, .4f));
            AfterWork(location, people);
        }
        /// <summary>
        /// Takes one unit from the location's item and applies it to the first person only. With an
        /// empty item amount it returns before any change, so AfterWork is not run. Tools and hats
        /// are equipped. For a buff, only its skill and energy modifiers are applied, and modifiers
        /// of any other type are skipped.
        /// </summary>
        public static void WorkConsume(Forage location, List<Person> people)
        {
            ItemAmountModifier itemModifier = new ItemAmountModifier();
            itemModifier.Current = -1;
            if(location.ItemAmount.IsEmpty())
            {
                return;
            }
            // Assumes at least one person; BeforeWork guarantees this, but direct callers of this
            // public method must also do so.
            Person mainPerson = people[0];
            location.ItemAmount.Change(itemModifier);
            if(location.ItemAmount.Item is Tool)
            {
                mainPerson.Equip(location.ItemAmount.Item as Tool);
                AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : location.Generated, "equip", "equip tool", 0);
            }
            else if(location.ItemAmount.Item is Hat)
            {
                mainPerson.Equip(location.ItemAmount.Item as Hat);
                AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : location.Generated, "equip", "equip hat", 0);
            }
            else if(location.ItemAmount.Item is Buff)
            {
                AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : location.Generated, "consume", "consume buff", 0);
                Buff buff = location.ItemAmount.Item as Buff;
                foreach(Modifier modifier in buff.Modifiers)
                {
                    if(modifier is SkillModifier)
                    {
                        mainPerson.Add(modifier as SkillModifier);
                    }
                    else if(modifier is EnergyModifier)
                    {
                        mainPerson.Add(modifier as EnergyModifier);
                    }
                }
            }
            AfterWork(location, people);
            // Only a buff that has just run out removes both itself and the location. Generated
            // "pearl" raises CONSUME_PEARL, any other non-empty Generated raises HEAL, and an
            // empty Generated raises neither.
            if(location.ItemAmount.IsEmpty() && location.ItemAmount.Item is Buff)
            {
                if(!string.IsNullOrEmpty(location.ItemAmount.Item.Generated))
                {
                    if(location.ItemAmount.Item.Generated == "pearl")
                    {
                        AchievementManager.TriggerEvent(EventTrigger.CONSUME_PEARL, null);
                    }
                    else
                    {
                        AchievementManager.TriggerEvent(EventTrigger.HEAL, null);
                    }
                }
                Collection.RemoveObject(location.ItemAmount.Item);
                Collection.RemoveObject(location);
                AnimationSequence.Add(Game.BuildView.RefreshDelay());
            }
        }
        /// <summary>
        /// Adds BUILD work and, if that fills the amount, reports completion. Generated builds skip
        /// the COMPLETE_BUILD achievement and the building_built event, whose is_upgraded flag is
        /// true for tier levels above 1. For hidden tiers, the burn animation is queued only while
        /// the fight view is inactive, whatever UseAnimation says. HIDDEN and CONSUME categories
        /// are removed from the collection after AfterWork, and only if the amount is still full at
        /// that point.
        /// </summary>
        public static void WorkBuild(Build location, List<Person> people)
        {
            for(int i = 0; i < people.Count; i++)
            {
                location.Amount.Change(people[i].FindSkill(SkillType.BUILD).Work());
            }
            if(location.Amount.IsFull())
            {
                AnalyticsManager.TaskCompletes(string.IsNullOrEmpty(location.Generated) ? location.Id : location.Generated, "build", "build complete", 0);
                if(string.IsNullOrEmpty(location.Generated))
                {
                    AchievementManager.TriggerEvent(EventTrigger.COMPLETE_BUILD, location.Group);
                }
                if(location.Tier.Category == BuildCategory.Tool)
                {
                    AchievementManager.TriggerEvent(EventTrigger.BUILD_TOOL, null);
                }
                if(string.IsNullOrEmpty(location.Generated))
                {
                    AnalyticsManager.SendEvent("building_built", new Dictionary<string, object>() { { "building_id", location.Id }, { "is_upgraded", location.Tier.Level > 1 } });
                }
                if (location.Tier.Visible)
                {
                    if (UseAnimation)
                    {
                        AnimationSequence.Add(Game.BuildView.HandleView.RefreshDelay(0, 1));
                        AnimationSequence.Add(Game.BuildView.BurnDelay(0, 0, .5f));
                        AnimationSequence.Add(Game.BuildView.CloseHandleForBurn(0, .2f));
                        AnimationSequence.Add(Game.CampView.RefreshDelay(.1f, 0));
                        AnimationSequence.Wait(1);
                    }
                    else
                    {
                        Game.CampView.Refresh();
                    }
                }
                else
                {
                    if(!FightView.instance.gameObject.activeSelf)
                    {
                        AnimationSequence.Add(Game.BuildView.HandleView.RefreshDelay(0, 1));
                        AnimationSequence.Add(Game.BuildView.BurnDelay(0, 0, .5f));
                        AnimationSequence.Add(Game.BuildView.CloseHandleForBurn(0, .5f));
                        AnimationSequence.Wait(.5f);
                    }
                }
            }
            AfterWork(location, people);
            if(location.Amount.IsFull())
            {
                if(location.Tier.Category == BuildCategory.HIDDEN)
                {
                    Collection.RemoveObject(location);
                }
                if(location.Tier.Category == BuildCategory.CONSUME)
                {
                    Collection.RemoveObject(location);
                }
            }
            Game.BuildView.PlaySoundComplete();
            if(UseAnimation)
            {
                AnimationSequence.Add(Game.CloseToMain());
                AnimationSequence.Add(Game.BuildView.RefreshDelay(.1f, 0));
            }
            else
            {
                Game.CloseToMain();
                Game.BuildView.Refresh();
            }
        }
        /// <summary>
        /// Moves a person's role and equipment onto a replacement, then locks the original. A busy
        /// person's assignment is handed over; the replacement is appended at the end of the People
        /// list rather than put in the old position.
        /// </summary>
        public static void Upgrade(Person fromPerson, Person toPerson)
        {
            toPerson.Unlock();
            if(fromPerson.IsBusy())
            {
                Assignment assignment = fromPerson.Assignment;
                assignment.People.Remove(fromPerson);
                assignment.People.Add(toPerson);
                fromPerson.Assignment = null;
                toPerson.Assignment = assignment;
            }
            Hat fromHat = fromPerson.Equipment.Hat;
            Tool fromTool = fromPerson.Equipment.Tool;
            if (fromHat != null)
            {
                Hat nullHat = null;
                // Equipping null takes the hat off; the returned value is used as the removed hat.
                var hat = fromPerson.Equip(nullHat);
                if (hat != null)
                {
                    // The hat goes to the replacement only if it can still take one, and that
                    // permission is then switched off. If it cannot take one, the removed hat is
                    // not equipped on anyone here.
                    if (toPerson.Equipment.CanEquipHat)
                    {
                        toPerson.Equip(hat);
                        toPerson.Equipment.CanEquipHat = false;
                    }
                }
            }
            if (fromTool != null)
            {
                Tool nullTool = null;
                var tool = fromPerson.Equip(nullTool);
                if (tool != null)
                {
                    if (toPerson.Equipment.CanEquipTool)
                    {
                        // Unlike the hat, CanEquipTool is left unchanged after the tool is moved
                        // across.
                        toPerson.Equip(tool);
                    }
                }
            }
            fromPerson.Lock();
        }
        /// <summary>
        /// Acts only when both locations are Builds or both are Labors; a mixed pair does nothing.
        /// </summary>
        public static void Upgrade(Location fromLocation, Location toLocation, bool showAnimations = true)
        {
            Build fromBuild = fromLocation as Build;
            Build toBuild = toLocation as Build;
            if(fromBuild != null && toBuild != null)
            {
                UpgradeBuilding(fromBuild, toBuild, showAnimations);
            }
            Labor fromLabor = fromLocation as Labor;
            Labor toLabor = toLocation as Labor;
            if(fromLabor != null && toLabor != null)
            {
                UpgradeLabor(fromLabor, toLabor, showAnimations);
            }
        }
        /// <summary>
        /// The upgraded building keeps the original's CreationTime. The view switches to the new
        /// building only if the old one is what it is currently showing.
        /// </summary>
        static void UpgradeBuilding(Build fromBuild, Build toBuild, bool showAnimations = true)
        {
            fromBuild.Lock();
            toBuild.Unlock();
            toBuild.CreationTime = fromBuild.CreationTime;
            AchievementManager.TriggerEvent(EventTrigger.UPGRADE, toBuild.Group);
            if(Game.BuildView.CurrentModel == fromBuild)
            {
                AnimationSequence.Add(Game.BuildView.UpgradeSwitchDelay(toBuild));
            }
            AnimationSequence.Add(Game.BuildView.RefreshDelay());
        }
        /// <summary>
        /// The workers are copied before they are removed, so the re-add loop does not read the
        /// assignment's list while Work.Remove runs. Permanent work is taken off the old labor
        /// before it is locked and registered on the new one after it is unlocked. Then the same
        /// workers are added back.
        /// </summary>
        static void UpgradeLabor(Labor fromLabor, Labor toLabor, bool showAnimations = true)
        {
            List<Person> people = null;
            if(fromLabor.Assignment != null && fromLabor.Assignment.People != null)
            {
                people = fromLabor.Assignment.People.ToList();
            }
            if(people != null)
            {
                for(int i = 0; i < people.Count; i++)
                {
                    Work.Remove(fromLabor, people[i]);
                }
            }
            Work.RemovePermanent(fromLabor);
            fromLabor.Lock();
            toLabor.Unlock();
            toLabor.CreationTime = fromLabor.CreationTime;
            Work.AddPermanent(toLabor);
            if(people != null)
            {
                for(int i = 0; i < people.Count; i++)
                {
                    Work.Add(toLabor, people[i]);
                }
            }
            Game.LaborView.Refresh();
            if(Game.LaborView.CurrentModel == fromLabor)
            {
                // Selection follows the upgrade only when the old labor was the one selected.
                Game.LaborView.Select(toLabor);
                Game.LaborView.Focus(Game.LaborView.CurrentView);
            }
        }
        /// <summary>
        /// Rolls one search result and publishes it as a new story. One part roll is made per
        /// person, and rolling stops at the first part found, so an empty people list never finds a
        /// part. Otherwise the result is either gems or up to two distinct resources, and counter
        /// (the remaining search time in hours) raises both the gem chance and the resource
        /// amounts.
        /// </summary>
        public static void Search(Explore location, List<Person> people)
        {
            Search search = location.Search;
            double counter = search.Duration.Countdown().TotalHours;
            List<ItemModifier> modifiers = new List<ItemModifier>();
            ItemAmount part = null;
            for(int i = people.Count; part == null && i-- > 0;)
            {
                part = PartialSearch(search);
            }
            bool isEssence = false;
            bool gotPart = part != null;
            AnalyticsManager.LocationSearch(location.Id);
            if(gotPart)
            {
                Change c = new Change { current = -1 };
                // The part's amount is lowered by one, and the Change returned by that call
                // becomes the reward modifier.
                c = part.Change(c);
                var modifier = new ItemModifier();
                modifier.Item = part.Item;
                modifier.Change(c);
                modifiers.Add(modifier);
                AnalyticsManager.PartFound(part.Item.Id, location.Id);
                AnalyticsManager.TaskCompletes(location.Id, "explore_search", "parts found", 0);
            }
            else
            {
                float essenceAmount = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_GEM_BASE_AMOUNT);
                float essenceRandomPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_GEM_RANDOM_PERCENT) / 100f;
                float resourceRandomPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_RESOURCE_RANDOM_PERCENT) / 100f;
                float resourceMinPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_RESOURCE_MIN_PERCENT) / 100f;
                float resourceMaxPercent = GlobalSettings.GetValue(GlobalSettings.Category.SEARCH_RESOURCE_MAX_PERCENT) / 100f;

                // The gem chance rises by one point per hour, within 1% to 30%. For example,
                // counter 5 gives 0.06; counter 40 gives 0.41, clamped to 0.3.
                float essenceCutoff = Mathf.Clamp(.01f + .01f * (float)counter, .01f, .3f);
                Resource essence = Collection.GetObject<Resource>("resource_gem");
                Resource mystic = Collection.GetObject<Resource>("resource_essence");
                isEssence = UnityEngine.Random.value < essenceCutoff;
                if(isEssence)
                {
                    var modifier = new ItemModifier();
                    modifier.Item = essence;
                    // Gem amount is the base times a factor drawn from ±the random percent,
                    // rounded up; for example, base 10 at 20% gives 8 to 12.
                    modifier.Current = Mathf.Ceil(essenceAmount * UnityEngine.Random.Range(1 - essenceRandomPercent, 1 + essenceRandomPercent));
                    modifiers.Add(modifier);
                    AnalyticsManager.TaskCompletes(location.Id, "explore_search", "gems found", (int)modifier.Current);
                }
                else
                {
                    float extra = 1;
                    // Candidates are every resource in the "resource" group except the two objects
                    // looked up above and any sealed ones; the loop runs backwards because it
                    // removes from the list it walks.
                    List<Resource> resources = Collection.GetGroup<Resource>("resource").ToList();
                    resources.Remove(essence);
                    resources.Remove(mystic);
                    for(int i = resources.Count - 1; i >= 0; i--)
                    {
                        Resource resource = resources[i];
                        if(resource.IsSealed())
                        {
                            resources.Remove(resource);
                        }
                    }
                    if(counter > 1)
                    {
                        // The random percent also serves as the exponent. With counter 4 and 50%,
                        // extra is 4^0.5 = 2; at one hour or less, extra stays 1.
                        extra = Mathf.Pow((float)counter, resourceRandomPercent);
                    }
                    int numResources = Mathf.Min(2, resources.Count);
                    // When fewer than two candidates exist, the single payout is doubled; with
                    // none, no resource is added.
                    extra *= numResources < 2 ? 2 : 1;
                    while(numResources-- > 0)
                    {
                        var modifier = new ItemModifier();
                        int index = UnityEngine.Random.Range(0, resources.Count);
                        Resource resource = resources[index];
                        resources.RemoveAt(index);
                        modifier.Item = resource;
                        // For example, extra 2, Max 100, a range of 10% to 20% and a spread of 50%
                        // give ceil(2 × 100 × 0.1..0.2 × 0.5..1.5), that is 10 to 60. The index
                        // draw excludes resources.Count, and each pick is removed, so no resource
                        // repeats.
                        modifier.Current = Mathf.Ceil(extra * resource.Amount.Max * UnityEngine.Random.Range(resourceMinPercent, resourceMaxPercent) * UnityEngine.Random.Range(1 - resourceRandomPercent, 1 + resourceRandomPercent));
                        modifiers.Add(modifier);
                    }
                    AnalyticsManager.TaskCompletes(location.Id, "explore_search", "resources found", 0);
                }
            }

            bool containsPart = false;
            foreach(ItemModifier modifier in modifiers)
            {
                containsPart |= modifier.Item is Part;
            }

            Story story = new Story();
            story.Lock = new Lock();
            story.Id = string.Format("story_part_{0}", Guid.NewGuid());
            story.CreationTime = Hourglass.ProjectedNow;
            story.Group = "story";
            story.People = people.ToList();
            story.Location = location;
            story.IsNew = true;
            string explore = Localization.Get(337);
            string gemText = Localization.Get(338);
            string essenceText = Localization.Get(339);
            string partText = Localization.Get(340);
            string take = Localization.Get(2539);
            string title = explore + " " + partText;
            string xml = isEssence ? gemText : essenceText;
            // The description is the part title when any reward is a part. Otherwise it is gemText
            // on the gem branch (isEssence) and essenceText on the resource branch.
            string telling = string.Format(@"<story id=""{0}""><description>{1}</description>\n", story.Id, containsPart ? title : xml);
            foreach(ItemModifier modifier in modifiers)
            {
                // Each reward appears twice: once here as a displayed text block, and once below
                // as an itemModifier inside the "next" choice's gain, in the same order.
                telling += string.Format("<textBlock background=\"true\">\n\t\t\t\t\t\t\t\t\t<description>+{0}</description>\n\t\t\t\t\t\t\t\t\t<image type=\"icon\" id=\"{1}\" />\n\t\t\t\t\t\t\t\t</textBlock>", modifier.Current, modifier.Item.Id);
            }
            telling += string.Format("<choice id=\"next\">\n\t\t\t\t\t\t<title>{0}</title>\n\t\t\t\t\t\t<gain>", take);
            foreach(ItemModifier modifier in modifiers)
            {
                telling += string.Format(@"<itemModifier id=""{0}"" current=""{1}"" />", modifier.Item.Id, modifier.Current);
            }
            telling += "</gain></choice>";
            if(search.Parts != null)
            {
                telling += string.Format(@"<addon type=""PartShop"" />");
            }
            telling += "</story>";
            story.Telling = telling;
            story.Content = telling;
            story.Generated = "search";

            Collection.AddStory(story.Id, story);
        }
        /// <summary>
        /// Makes one roll and walks the parts, giving each a consecutive interval as wide as its
        /// Chance. For chances 0.2 and 0.3, a roll of 0.35 falls in [0.2, 0.5] and picks the second
        /// part. A roll that lands on an empty part, or above the sum of all chances, returns null
        /// with no second try. A roll exactly on a boundary goes to the earlier part.
        /// </summary>
        static ItemAmount PartialSearch(Search search)
        {
            float chance = UnityEngine.Random.value;
            float min = 0;
            float max = 0;
            for(int i = 0; i < search.Parts.Count; i++)
            {
                min = max;
                max = min + search.Parts[i].Chance;
                if(chance >= min && chance <= max && !search.Parts[i].IsEmpty())
                {
                    return search.Parts[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Builds a story from the cookbook recipe with this id; a missing recipe leaves recipe
        /// null, and when the factory returns null the method stops. The people list is stored as
        /// given, not copied.
        /// </summary>
        public static void CreateStory(string storyId, Location location = null, List<Person> people = null, float progress = 1)
        {
            Recipe recipe = null;
            Collection.CookBook.Recipes.TryGetValue(storyId, out recipe);
            Base created = Collection.Factory.Create(recipe);
            if(created == null)
            {
                return;
            }
            Story story = created as Story;
            story.Progress = progress;
            story.Location = location;
            story.People = people;
            // The story is attached to its location only when it was newly added and has a
            // location.
            if(Collection.AddStory(story.Id, story) && story.Location != null)
            {
                story.Location.AddStory(story);
            }
            // Sent whether or not AddStory added the story.
            AnalyticsManager.SendEvent("story_start", new Dictionary<string, object>() { { "story_id", story.Id } });
        }
    }
}
