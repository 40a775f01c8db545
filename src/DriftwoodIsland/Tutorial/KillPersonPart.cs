/*
 * A tutorial step that lets the player select anything, deploy anyone anywhere and open every
 * panel except people, settings and shop. It finishes when the configured person's energy is empty
 * and that person isn't sealed.
 */
using UnityEngine;
using UnityEngine.Events;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Tutorial
{
	public class KillPersonPart : TutorialPart
	{
		[SerializeField] string id = string.Empty;
		public override bool CanSelect(string ID) { return true; }
		public override bool CanOpen(string ID) { return ID != "people" && ID != "settings" && ID != "shop"; }
		public override bool CanDeploy(Location location, Person person) { return true; }

		protected override bool CheckEndCondition()
		{
			Person person = Collection.GetObject<Person>(id);
			if (person.IsSealed()) return false;
			else if (person.Energy.IsEmpty())
			{
				Game.PeopleView.Refresh();
				Game.RehabView.Refresh();
				return true;
			}
			return false;
		}
	}
}
