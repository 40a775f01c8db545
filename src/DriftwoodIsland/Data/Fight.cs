using System.Collections.Generic;
using System.Xml;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A fight of a story, set up by StoryReader and played by FightView: the story's people
	/// against one enemy. Each round the wheel is spun: the enemy's share of it (enemy.Roll) is its
	/// fight skill over both sides' fight skills, counting only people with energy left. The side
	/// the wheel stops on wins the round and the other side loses one energy (every person left,
	/// or the enemy). The fight ends when the enemy or all the people have no energy left; the
	/// story then goes on with win or lose (or escape, if the player runs).
	/// </summary>
	public class Fight
	{
		/// <summary>
		/// Energy a side loses for each round it loses.
		/// </summary>
		private const float DAMAGE = 1f;

		public string uid;
		public Enemy enemy;
		public List<Person> people;
		public Location location;
		public XmlNode telling;
		public XmlNode win;
		public XmlNode lose;
		public StoryChoice attack;
		public StoryChoice escape;
		public StoryReader storyReader;

		/// <summary>
		/// Sets the enemy's share of the wheel for the fight's start and returns the skill totals.
		/// </summary>
		public FightState Start()
		{
			FightState state = new FightState();
			UpdateSkills(ref state);
			return state;
		}

		/// <summary>
		/// Fights one round.
		/// </summary>
		public FightState Attack()
		{
			FightState state = new FightState();
			UpdateSkills(ref state);

			state.roll = UnityEngine.Random.value;
			state.attackEnemyWin = state.roll < enemy.Roll;
			state.attackPeopleWin = !state.attackEnemyWin;

			if (state.attackEnemyWin)
			{
				foreach (Person person in Fighters())
				{
					person.Energy.Change(new Change { current = -DAMAGE });
				}
			}
			else
			{
				enemy.energy.Change(new Change { current = -DAMAGE });
			}

			state.fightPeopleWin = enemy.energy.IsEmpty();
			state.fightEnemyWin = !state.fightPeopleWin && Fighters().Count == 0;
			return state;
		}

		/// <summary>
		/// Reports how the fight ended to analytics.
		/// </summary>
		public void SendEvent(bool escape, bool win)
		{
			AnalyticsManager.SendEvent("fight", new Dictionary<string, object>()
				{
					{ "fight_id", uid },
					{ "enemy_id", enemy.person != null ? enemy.person.Id : "NA" },
					{ "location_id", location != null ? location.Id : "NA" },
					{ "escape", escape },
					{ "win", win }
				});
		}

		/// <summary>
		/// The people still able to fight: those with energy left.
		/// </summary>
		private List<Person> Fighters()
		{
			return people.FindAll(x => !x.Energy.IsEmpty());
		}

		private void UpdateSkills(ref FightState state)
		{
			state.enemySkill = enemy.skill.Current;
			state.peopleSkill = 0f;
			foreach (Person person in Fighters())
			{
				Skill skill = person.FindSkill(SkillType.FIGHT);
				if (skill != null)
				{
					state.peopleSkill += skill.Current;
				}
			}

			float total = state.enemySkill + state.peopleSkill;
			enemy.Roll = total > 0f ? state.enemySkill / total : 0.5f;
		}
	}
}
