/*
 * Extension methods for Person and Mech that cover skill and energy changes, equipment, status
 * checks and crew handling. Skill modifiers go through FindSkill and the Skill's own Add and
 * Remove, and each skill change is reported to AnalyticsManager. Equipping a Tool or Hat takes the
 * old item's modifiers off before applying the new one's. A Mech's skills are rebuilt by Calculate
 * from its crew's skills and its Items. Enter, Exit and EquipItem call Calculate or change lock
 * state, and Enter and Exit refresh Game.PeopleView.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    public static class PersonExtension
    {
        /// <summary>
        /// Returns the first skill of that type, or null when the person lacks it.
        /// </summary>
        public static Skill FindSkill(this Person person, SkillType skillType)
        {
            Skill skill = null;

            for (int i = 0; i < person.Skills.Count; ++i)
            {
                if (person.Skills[i].Type == skillType)
                {
                    skill = person.Skills[i];
                    break;
                }
            }

            return skill;
        }

        public static Change Add(this Person person, Modifier modifier)
        {
            // Dispatches by runtime type; any other modifier kind returns a default Change and
            // alters nothing.
            if (modifier is SkillModifier)
                return Add(person, modifier as SkillModifier);

            if (modifier is EnergyModifier)
                return Add(person, modifier as EnergyModifier);

            return new Change();
        }

        public static Change Add(this Person person, SkillModifier skillModifier)
        {
            Skill skill = FindSkill(person, skillModifier.Type);

            // A missing skill or one with Max 0 is left untouched and gets a default Change, with
            // no analytics event sent.
            if (skill == null || skill.Max == 0)
                return new Change();

            // Kept so the event can report the delta: Current going from 4.4 to 6.6 sends change
            // RoundToInt(2.2) = 2 and total 7.
            float oldValue = skill.Current;

            Change change = skill.Change(skill.Add(skillModifier));
            AnalyticsManager.SendEvent("stat_change", new Dictionary<string, object>()
                {
                    { "survivor_id", person.Id },
                    { "skill_id", skillModifier.Type },
                    { "change", Mathf.RoundToInt( change.current - oldValue )},
                    { "total", Mathf.RoundToInt(change.current) },
                    { "source_id", "NA" }
                });

            return change;
        }

        public static Change Add(this Person person, EnergyModifier energyModifier)
        {
            Change change = person.Energy.Change(person.Energy.Add(energyModifier));
            // After the modifier is applied, Max is raised to at least 10, so a Max of 8 becomes
            // 10 while 12 stays 12.
            person.Energy.Max = Mathf.Max(10f, person.Energy.Max);
            return change;
        }

        public static Change Remove(this Person person, SkillModifier skillModifier)
        {
            Skill skill = FindSkill(person, skillModifier.Type);

            // The same guard as in adding: no skill or a Max of 0 means no change and no event.
            if (skill == null || skill.Max == 0)
                return new Change();

            float oldValue = skill.Current;

            Change change = skill.Change(skill.Remove(skillModifier));
            AnalyticsManager.SendEvent("stat_change", new Dictionary<string, object>()
                {
                    { "survivor_id", person.Id },
                    { "skill_id", skillModifier.Type },
                    { "change", Mathf.RoundToInt( change.current - oldValue )},
                    { "total", Mathf.RoundToInt(change.current) },
                    { "source_id", "NA" }
                });
            return change;
        }

        public static Change Remove(this Person person, EnergyModifier energyModifier)
        {
            return person.Energy.Change(person.Energy.Remove(energyModifier));
        }

        public static Tool Equip(this Person person, Tool tool)
        {
            // A non-null tool is refused with null and nothing changed when the person cannot
            // equip one; null always passes and unequips the tool.
            if (tool != null)
                if (!person.Equipment.CanEquipTool)
                    return null;

            var mech = person as Mech;
            // A Mech appends the item to its Items and recalculates instead of using the Equipment
            // slot, and returns null rather than a previous tool.
            if (mech != null)
            {
                mech.EquipItem(tool);
                return null;
            }

            Tool oldTool = person.Equipment.Tool;

            // The old bonuses come off before the swap so modifiers never stack; without this they
            // would stay after the tool is gone.
            if (oldTool != null)
                for (int i = 0; i < oldTool.SkillModifiers.Count; ++i)
                    person.Remove(oldTool.SkillModifiers[i]);

            person.Equipment.Tool = tool;

            if (person.Equipment.Tool != null)
                for (int i = 0; i < person.Equipment.Tool.SkillModifiers.Count; ++i)
                    person.Add(person.Equipment.Tool.SkillModifiers[i]);

            // The old tool goes back to the caller, or null when nothing was equipped.
            return oldTool;
        }

        public static Hat Equip(this Person person, Hat hat)
        {
            if (hat != null)
                if (!person.Equipment.CanEquipHat)
                    return null;

            var mech = person as Mech;
            if (mech != null)
            {
                mech.EquipItem(hat);
                return null;
            }

            Hat oldHat = person.Equipment.Hat;

            if (oldHat != null)
                for (int i = 0; i < oldHat.SkillModifiers.Count; ++i)
                    person.Remove(oldHat.SkillModifiers[i]);

            person.Equipment.Hat = hat;

            if (person.Equipment.Hat != null)
                for (int i = 0; i < person.Equipment.Hat.SkillModifiers.Count; ++i)
                    person.Add(person.Equipment.Hat.SkillModifiers[i]);

            // Set after every call that gets this far, including unequipping with null, so a later
            // non-null hat is refused until the flag is set true elsewhere.
            person.Equipment.CanEquipHat = false;

            return oldHat;
        }

        public static bool IsBusy(this Person person)
        {
            return person.Assignment != null;
        }

        public static bool IsHealing(this Person person)
        {
            return person.IsBusy() && person.Assignment.Location is Rehab;
        }

        public static bool IsDead(this Person person)
        {
            // Dead when energy is empty, or when charges are limited and none are left; unlimited
            // or absent charges never count.
            if (person.Energy.IsEmpty())
                return true;

            if (person.HasCharges())
                if (person.Charge.IsEmpty())
                    return true;

            return false;
        }

        public static bool IsAssignable(this Person person)
        {
            if (person.IsBusy())
                return false;

            if (person.IsDead())
                return false;

            return true;
        }

        public static bool IsAvailable(this Person person)
        {
            // Depends only on the lock state; unlike IsAssignable, it ignores assignment and
            // death.
            return !person.IsLocked();
        }

        public static float MaxSkill(this Person person)
        {
            // Starting at 0 makes a null person or one with no skills report 0.
            float max = 0;

            if (person == null)
                return max;

            if (person.Skills == null || person.Skills.Count == 0)
                return max;

            foreach (Skill skill in person.Skills)
                max = Mathf.Max(skill.Max, max);

            return max;
        }

        public static float MaxSkill(this Person person, SkillType type)
        {
            return person.FindSkill(type) != null ? person.FindSkill(type).Max : 0f;
        }

        public static bool IsVanilla(this Person person)
        {
            return person.Vanilla;
        }


        public static void Lock(this Person person)
        {
            ((ILockable)person).Lock();

            // After locking, any current assignment is dropped through Work.Remove, so a locked
            // person does not stay at its location.
            if (person.IsBusy())
                Work.Remove(person.Assignment.Location, person);
        }

        public static bool HasCharges(this Person person)
        {
            if (person == null)
                return false;

            if (person.Charge == null)
                return false;

            return !person.Charge.Unlimited;
        }

        public static void UseCharge(this Person person)
        {
            // Only limited charges are spent, for example RawCurrent 3 becomes 2; unlimited or
            // null charges are untouched.
            if (HasCharges(person))
                person.Charge.RawCurrent--;
        }

        public static bool CanExplore(this Person person)
        {
            Skill exploreSkill = person.FindSkill(SkillType.EXPLORE);

            // Mathf.Approximately treats a Max that is within float tolerance of zero as no skill.
            bool hasExploreSkill = (exploreSkill != null && !Mathf.Approximately(exploreSkill.Max, 0f)) ? true : false;

            return hasExploreSkill;
        }

        public static bool CanForage(this Person person)
        {
            Skill gatherSkill = person.FindSkill(SkillType.FORAGE);

            bool hasGatherSkill = (gatherSkill != null && !Mathf.Approximately(gatherSkill.Max, 0f)) ? true : false;

            return hasGatherSkill;
        }

        public static bool CanLabor(this Person person, Labor labor)
        {
            Skill gatherSkill = person.FindSkill(SkillType.FORAGE);

            bool hasGatherSkill = (gatherSkill != null && !Mathf.Approximately(gatherSkill.Max, 0f)) ? true : false;

            if (!hasGatherSkill)
                return false;

            // Needs a nonzero gather skill first; the bird cage is birds only, the mechanism
            // excludes mechs and birds, the forest excludes birds.
            switch (labor.Type)
            {
                case LaborType.BirdCage:
                    return person is Bird ? true : false;
                case LaborType.Mechanism:
                    return (person is Mech || person is Bird) ? false : true;
                case LaborType.Forest:
                    return (!(person is Bird)) ? true : false;
                default:
                    // Labor types not listed are refused.
                    return false;
            }
        }

        public static bool CanBuild(this Person person)
        {
            Skill craftSkill = person.FindSkill(SkillType.BUILD);

            bool hasCraftSkill = (craftSkill != null && !Mathf.Approximately(craftSkill.Max, 0f)) ? true : false;

            return hasCraftSkill;
        }

        public static void Add(this Mech mech, Person person)
        {
            if (mech.Crew == null)
                mech.Crew = new List<Person>();

            // No duplicate check here; Calculate removes repeats with Distinct.
            mech.Crew.Add(person);
        }

        public static void Remove(this Mech mech, Person person)
        {
            if (mech.Crew != null)
            {
                mech.Crew.Remove(person);

                // An emptied crew becomes null, which Calculate treats as no crew.
                if (mech.Crew.Count == 0)
                    mech.Crew = null;
            }
        }

        public static void Calculate(this Person person)
        {
            var mech = person as Mech;
            if (mech != null)
                mech.Calculate();
        }

        public static void Calculate(this Mech mech)
        {
            // 1) Clear
            foreach (Skill skill in mech.Skills)
            {
                // Each call rebuilds the totals from zero, so repeated calls do not pile up.
                skill.RawCurrent = 0f;
                skill.Max = 0f;
            }

            // 2) Check people
            if (mech.Crew == null)
                return;

            // A null crew has already returned, with every skill at zero and no item bonuses
            // applied. Duplicates are dropped so a person added twice counts once.
            mech.Crew = mech.Crew.Distinct().ToList();

            // Crew values add up per skill type: members with FORAGE Max 3 and 5 give the mech
            // FORAGE Max 8, and their Current values sum into RawCurrent the same way.
            foreach (Person person in mech.Crew)
            {
                foreach (Skill skill in mech.Skills)
                {
                    Skill personSkill = person.FindSkill(skill.Type);

                    if (personSkill != null)
                    {
                        skill.Max += personSkill.Max;
                        skill.RawCurrent += personSkill.Current;
                    }
                }
            }

            // 3) Check items
            //    NOTE: the item for mech should be only tool and hat for now
            if (mech.Equipment.Tool == null)
                mech.Equipment.Tool = new Tool();

            // The cached modifier lists are emptied before the items are read again, so they
            // reflect only the current Items.
            if (mech.Equipment.Tool.SkillModifiers == null)
                mech.Equipment.Tool.SkillModifiers = new List<SkillModifier>();
            else
                mech.Equipment.Tool.SkillModifiers.Clear();

            if (mech.Equipment.Hat == null)
                mech.Equipment.Hat = new Hat();

            if (mech.Equipment.Hat.SkillModifiers == null)
                mech.Equipment.Hat.SkillModifiers = new List<SkillModifier>();
            else
                mech.Equipment.Hat.SkillModifiers.Clear();

            if (mech.Items == null)
                mech.Items = new List<Item>();

            // Item modifiers raise RawCurrent but not Max, and only skills the mech has are
            // affected: a tool with FORAGE +2 on a crew total of 8 gives RawCurrent 10.
            foreach (Item item in mech.Items)
            {
                var tool = item as Tool;
                if (tool != null)
                {
                    foreach (SkillModifier modifier in tool.SkillModifiers)
                    {
                        // Cache
                        mech.Equipment.Tool.SkillModifiers.Add(modifier);

                        Skill skill = mech.FindSkill(modifier.Type);

                        if (skill != null)
                            skill.RawCurrent += modifier.Current;
                    }
                }


                var hat = item as Hat;
                if (hat != null)
                {
                    foreach (SkillModifier modifier in hat.SkillModifiers)
                    {
                        Skill skill = mech.FindSkill(modifier.Type);

                        if (skill != null)
                            skill.RawCurrent += modifier.Current;
                    }
                }
            }
        }

        public static void Enter(this Mech mech, List<Person> list)
        {
            foreach (Person person in list)
                mech.Add(person);
            // Skills are recomputed before the energy check and unlock, so the mech reflects its
            // new crew at once.
            mech.Calculate();
            
            // A locked mech with near-zero energy progress is refilled to Max; this must run
            // before Unlock, after which IsLocked would be false.
            if (mech.IsLocked() && Mathf.Approximately(mech.Energy.Progress(), 0f))
                mech.Energy.RawCurrent = mech.Energy.Max;

            // Drop unlock and refresh
            mech.Unlock();
            Game.PeopleView.Refresh();
        }

        public static void Exit(this Mech mech)
        {
            if (mech.Crew != null)
                mech.Crew.Clear();
            // The crew is emptied rather than set to null, so a later Calculate passes its null
            // check with no people and leaves the skills at zero.
            mech.Lock();
            Game.PeopleView.Refresh();
        }

        public static Item EquipItem(this Mech mech, Item item)
        {
            if (mech.Items == null)
                mech.Items = new List<Item>();

            // Items build up: equipping does not replace an earlier item, and Calculate sums every
            // tool and hat present.
            mech.Items.Add(item);
            mech.Calculate();

            return item;
        }
    }
}
