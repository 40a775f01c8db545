/*
 * Creates one consumable robot person with three charges, 200 energy, every skill full at 200 and
 * no hat or tool, and adds it straight to the collection; nothing is returned.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Data.Collection;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public static class PersonHelper
    {
        public static void GenerateConsumablePerson() 
        {
            Person person = new Person();
            person.Id = "person_" + Guid.NewGuid().ToString();
            person.Group = "person";
            person.Lock = new Lock();
            // Runs on the Lock assigned just above, so the person starts unlocked.
            person.Unlock();
            // Three charges, against the single charge given to generated birds.
            person.Charge = new Amount() {
                Unlimited = false,
                Max = 3,
                RawCurrent = 3
            };
            person.DescriptionInfo = new DescriptionInfo(){
                Title = "Bamboo",
                Description = "Robot"
            };
            person.IconInfo = new IconInfo() { 
                IconId = "placeholder_robot",
                GroupIconId = "placeholder_robot"
            };
            person.LookInfo = null; // Do not generate look info
            person.Energy = new Energy() { Max = 200, RawCurrent = 200 };
            person.Equipment = new Equipment() { 
                CanEquipHat = false,
                CanEquipTool = false
            };
            person.Generated = "consumable_person";
            person.IsNew = true;
            person.Vanilla = false;

            person.Skills = new System.Collections.Generic.List<Skill>() 
            {
                new Skill() { Type = SkillType.FIGHT },
                new Skill() { Type = SkillType.FORAGE },
                new Skill() { Type = SkillType.EXPLORE },
                new Skill() { Type = SkillType.BUILD }
            };

            // Unlike birds, this person starts with all four skills at the same full value.
            foreach(var skill in person.Skills) {
                skill.Underflow = true;
                skill.Max = 200;
                skill.RawCurrent = 200;              
            }

            Collection.AddObject(person);
        }
    }
}
