/*
 * Drives an enemy portrait's fight animation. Assigning an Enemy swaps in that enemy's icon and
 * turns the animator's Fight bool on, and clearing it turns Fight off. Coroutines only start on an
 * active object, so the requested state is kept in fight and applied again from OnEnable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland {
	public class EnemyAnimation : UIBehaviour {
		[SerializeField] private Image image;
		[SerializeField] private Animator animator;

		private Enemy enemy;
		/// <summary>
		/// Set only when a non-null enemy is assigned, so OnEnable calls Show, which dereferences
		/// enemy, only when that is possible.
		/// </summary>
		private bool fight;
		private IEnumerator _animatingShow;
		private IEnumerator _animatingHide;

		private int fightHash = Animator.StringToHash("Fight");

		public Enemy Enemy {
			set {
				enemy = value;
				if (enemy != null) {
					fight = true;
					Show();
				} else {
					fight = false;
					Hide();
				}

			}
		}

		protected override void OnEnable() {
			if (fight) {
				Show();
			} else {
				Hide();
			}
		}

		private void Show() {
			image.sprite = DriftwoodIsland.Data.Collection.GetIcon(enemy.person.IconInfo.IconId);

			// The sprite is set even while inactive; only the animator change waits for the object
			// to be active.
			if (gameObject.activeSelf && gameObject.activeInHierarchy) {
				if (_animatingShow != null)
					StopCoroutine(_animatingShow);
				StartCoroutine(_animatingShow = ShowCoroutine());
			}
		}

		private IEnumerator ShowCoroutine() {
			// Each coroutine polls every frame until the animator reports initialized, then writes
			// the Fight parameter once.
			var animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;
			animator.SetBool(fightHash, true);
		}

		private void Hide() {
			if (gameObject.activeSelf && gameObject.activeInHierarchy) {
				if (_animatingHide != null)
					StopCoroutine(_animatingHide);
				StartCoroutine(_animatingHide = HideCoroutine());
			}
		}

		private IEnumerator HideCoroutine() {
			var animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;
			animator.SetBool(fightHash, false);
		}

		/// <summary>
		/// Destroys this view and then asks the engine to unload assets that are no longer
		/// referenced.
		/// </summary>
		private void OnFightEnd() {
			Destroy(gameObject);
			Resources.UnloadUnusedAssets();
		}
	}
}
