/*
 * Runs the tutorial as an ordered list of part prefabs, with progress held in GameData.Tutorial.
 * Each Process call resumes at the saved index and keeps one part alive at a time as a child.
 * Parts whose Check passes are torn down, and it stops at the first unfinished part, showing it
 * and calling Begin. Finishing the list, filling the explore_ridge discovery or calling Cancel all
 * lead to EndTutorial. While a part is live, the Can and MustSelect queries defer to it; otherwise
 * nothing is blocked.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using DriftwoodIsland.Logic;

using DataCollection = DriftwoodIsland.Data.Collection;

namespace DriftwoodIsland.Tutorial {
	public class TutorialView : MonoBehaviour {
		/// <summary>
		/// Looked up on the first Process after Game.IsReady and kept from then on.
		/// </summary>
		private DriftwoodIsland.Data.Explore checkpoint;

		[Header("Skip Button")]
		public Button skipButton;

		[Header("Settings")]
		[SerializeField] private List<TutorialPart> list;

		[SerializeField] private TutorialPart current;

		public UnityEvent OnTutorialUpdate = new UnityEvent();

		public void Cancel() {
			EndTutorial();
		}

		public void Process() {
			if (!DataCollection.GameData.Tutorial.Enabled) {
				return;
			}

			if (Game.IsReady && checkpoint == null) {
				checkpoint = DataCollection.GetObject<DriftwoodIsland.Data.Explore>("explore_ridge");
			}

			if (checkpoint != null && checkpoint.Discover.Amount.IsFull()) {
				EndTutorial();
				return;
			}

			if (DataCollection.GameData.Tutorial.Index < 0)
				DataCollection.GameData.Tutorial.Index = 0;

			if (DataCollection.GameData.Tutorial.Index >= list.Count) {
				EndTutorial();
				return;
			}

			// Example: with Index 2, a shown part 2 whose Check passes is ended and destroyed, and
			// i moves to 3. If part 3 fails Check, Index becomes 3, the part is activated with
			// Begin and the loop breaks. Reaching i == list.Count means every remaining part is
			// done.
			for (int i = DataCollection.GameData.Tutorial.Index; i <= list.Count; i++) {
				if (i == list.Count) {
					EndTutorial();
					return;
				}

				if (current != null) {
					// Destroys current tutorial if it's not what the current tutorial list says it should be
					// If the tutorial list is changed while the tutorial is playing, destroy current tutorial
					if (current.tutorialListId != i) {
						current.gameObject.SetActive(false);
						Destroy(current.gameObject);
						current = null;
					}
				}

				// New parts start inactive. A part whose Check already passes before it was ever
				// shown is never begun or ended; it is replaced on the next iteration.
				if (current == null) {
					current = Instantiate(list[i].gameObject).GetComponent<TutorialPart>();
					current.tutorialListId = i;
					current.transform.SetParent(transform, false);
					current.gameObject.SetActive(false); // initially inactive
				}

				skipButton.gameObject.SetActive(true);

				if (current.Check()) {
					// check if tutorial part is finished
					if (current.gameObject.activeSelf) {
						current.gameObject.SetActive(false);
						current.End();
						OnTutorialUpdate.Invoke();
						current.SendAnalytics();
						UnityEngine.Object.Destroy(current.gameObject);
						current = null;
					}
				}
				else {
					// The index is saved only for an unfinished part, so a later call resumes
					// there.
					DataCollection.GameData.Tutorial.Index = i;

					if (!current.gameObject.activeSelf) {
						current.gameObject.SetActive(true);
						current.Begin();
						// Screen dimmer on page changed
						OnTutorialUpdate.Invoke();
					}

					break;
				}
			}
		}

		private void EndTutorial() {
			PermissionsView.instance.Show();

			if (current != null) {
				current.End();
				current.gameObject.SetActive(false);
				Destroy(current.gameObject);
				current = null;
			}

			// Keeps Index beyond list.Count, so the range check in Process also ends the tutorial.
			DataCollection.GameData.Tutorial.Index = 1000; // out of list.count range
			DataCollection.GameData.Tutorial.Enabled = false;

			if (!Game.ExploreView.UseEmpty) {
				Game.ExploreView.UseEmpty = true;
			}

			if (!Game.ForageView.UseEmpty) {
				Game.ForageView.UseEmpty = true;
			}

			if (!Game.BuildView.UseEmpty) {
				Game.BuildView.UseEmpty = true;
			}

			if (!Game.LaborView.UseEmpty) {
				Game.LaborView.UseEmpty = true;
			}

			// Skip button
			skipButton.gameObject.SetActive(false);

			// Screen dimmer
			OnTutorialUpdate.Invoke();
		}

		// T083 If we are waiting for our selection, we cant return unless GROUP
		public bool MustSelectInGroup(string GROUP) {
			if (current == null) {
				return false;
			}

			return current.MustSelectInGroup(GROUP);
		}

		// T034 Returns false if selecting ID should be blocked
		public bool CanSelect(string ID) {
			// With no live part, nothing is blocked.
			if (current == null) {
				return true;
			}

			return current.CanSelect(ID);
		}

		public bool CanUse(string ID) {
			if (current == null) {
				return true;
			}

			return current.CanUse(ID);
		}

		public bool CanOpen(string ID) {
			if (current == null) {
				return true;
			}

			return current.CanOpen(ID);
		}

		public bool CanDeploy(DriftwoodIsland.Data.Location location, DriftwoodIsland.Data.Person person) {
			if (current == null) {
				return true;
			}

			return current.CanDeploy(location, person);
		}

		public TutorialPart Current {
			get {
				// adding a safeguard on tutorial rolling
				if (!DataCollection.GameData.Tutorial.Enabled) {
					return null;
				}

				return current;
			}
		}
	}
}
