/*
 * Shows one enemy in a list as a pooled character view, an energy bar and a dead marker. Assigning
 * Enemy clears the old character view and rebuilds everything from the new value. Clear returns
 * the character view to the "views" pool, so the next Refresh spawns a fresh one.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using OblaVan;

namespace DriftwoodIsland {
	public class EnemyItemView : ContainerView<Person> {
		[SerializeField]
		protected RectTransform characterContainer;
		[SerializeField]
		protected Image deadImage;
		protected CharacterView characterView;
		private Enemy enemy;
		[SerializeField]
		protected EnergyView energyView;

		/// <summary>
		/// Setting this despawns and respawns the character view, even when the same enemy is
		/// assigned again.
		/// </summary>
		public Enemy Enemy {
			set {
				Clear();
				enemy = value;
				Refresh();
			}
		}
		public void TakeDamage() {
			// Reassigning rebuilds the view first, so the damage effect plays on the newly spawned
			// character view.
			Enemy = enemy;
			characterView.TakeDamage();
		}
		
		public override void Refresh() {
			

			if (characterView == null) {
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer).GetComponent<CharacterView>();
				characterView.transform.localScale = Vector3.one;
			}
			
			energyView.Energy = enemy.energy;
			if (enemy.person != null) {
				characterView.Person = enemy.person;
				characterView.transform.localScale = Vector3.one;
				characterView.Refresh();
			}
			
			// The marker follows the energy: shown when it is empty, hidden otherwise, and the
			// activeSelf checks skip redundant SetActive calls.
			if (enemy.energy.IsEmpty() && !deadImage.gameObject.activeSelf) {
				deadImage.gameObject.SetActive(true);
			}
			else if (!enemy.energy.IsEmpty() && deadImage.gameObject.activeSelf) {
				deadImage.gameObject.SetActive(false);
			}
		}

		public override void Clear() {
			base.Clear();

			if (characterView != null) {
				characterView.Clear();
				PoolManager.Pools["views"].Despawn(characterView.transform);
				characterView = null;
			}
		}
	}
}
