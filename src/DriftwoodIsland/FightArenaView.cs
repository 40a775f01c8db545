/*
 * Builds the fight scene from pooled views. AddEnemy and AddPeople spawn item views from the
 * "views" pool into their containers, and Clear despawns them again. The remaining methods pass
 * damage animations and refreshes to those items, and push skill and roll values to the shared
 * FightStatusView. Only one enemy reference is kept, so Clear is expected to run before a new
 * enemy is added.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;
using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
	public class FightArenaView : BasicView
	{
	    [Header("Containers")]
	    [SerializeField] protected RectTransform enemyContainer;
	    [SerializeField] protected RectTransform peopleContainer;

		protected EnemyItemView enemy;
		protected List<PersonItemView> people = new List<PersonItemView>();

		[Header("Fight Status")] 
		[SerializeField] protected FightStatusView fightStatusView;

		public void AddEnemy(Enemy enemy)
		{
			EnemyItemView item = PoolManager.Pools["views"].Spawn("EnemyItemView", enemyContainer).GetComponent<EnemyItemView>();
			item.Init();
			// Forces unit scale on the spawned instance, whatever its reparenting or earlier use
			// left behind.
			item.transform.localScale = Vector3.one;

			item.Enemy = enemy;
			this.enemy = item;
		}

		public void AddPeople(List<Person> people)
		{
			for(int i = 0; i < people.Count; i++) 
			{
				AddPerson(people[i]);
			}
		}
		public void AddPerson(Person person)
		{
			PersonItemView item = PoolManager.Pools["views"].Spawn("PersonItemView", peopleContainer).GetComponent<PersonItemView>();
			item.Init();
			item.transform.localScale = Vector3.one;

			item.Person = person;
			people.Add(item);
		}

		public override void Clear()
		{
			base.Clear();

			if(enemy != null)
			{
				PoolManager.Pools["views"].Despawn(enemy.transform);
				enemy = null;
			}
			// Iterates backwards so that RemoveAt never shifts an item that has not been visited
			// yet.
			for(int i = people.Count - 1; i >= 0; i--)
			{
				people[i].Clear();
				PoolManager.Pools["views"].Despawn(people[i].transform);
				people.RemoveAt(i);
			}
			people.Clear();
		}

		public void AnimateEnemyDamage()
		{
			// Requires AddEnemy to have run since the last Clear; otherwise enemy is null.
			enemy.TakeDamage();
		}
		public void AnimatePeopleDamage()
		{
			foreach(PersonItemView item in people)
			{
				item.TakeDamage();
			}
		}

		public override void Refresh()
		{
			foreach(PersonItemView item in people)
			{
				item.Refresh();
			}
		}

		public void UpdateStats(float enemySkill, float peopleSkill, float enemyRoll)
		{
		    fightStatusView.EnemySkill = enemySkill;
		    fightStatusView.PeopleSkill = peopleSkill;
		    fightStatusView.Roll = enemyRoll;
		}

		public void AnimateRoll(float roll, float duration)
		{
		    // Always asks for exactly one full turn before the pointer lands on roll.
		    fightStatusView.AnimateRoll(roll, 1, duration);
		}

		public void ResetRoll(float roll)
		{
		    fightStatusView.ResetRoll(roll);
		}

	}
}
