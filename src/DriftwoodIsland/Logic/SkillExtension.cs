/*
 * Turns a skill into a Change with min and max at 0 and current set to the skill's Current rounded
 * up.
 */
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    public static class SkillExtension
    {
        public static Change Work(this Skill skill)
        {
            Change change = new Change();

            change.min = 0;
            change.max = 0;
            // Rounded up, so a Current of 2.1 gives 3.
            change.current = Mathf.Ceil(skill.Current);

            return change;
        }
    }
}
