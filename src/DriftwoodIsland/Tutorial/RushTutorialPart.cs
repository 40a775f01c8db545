/*
 * Guides the player to press the rush button: a hand pops in over the button and loops the shared
 * tap animation while the button is shown. Begin builds the paused tap loop before Show starts the
 * pop-in, and the pop-in's completion plays the loop.
 */
using UnityEngine;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial {
	public class RushTutorialPart : TutorialPart {
		bool wasShown = false;

		public RushTutorialPart() {

		}

		/// <summary>
		/// The step can finish only after LateUpdate has seen the button hidden at least once.
		/// After that, a missing Explore model ends it; otherwise it ends once the model's Amount
		/// is no longer empty.
		/// </summary>
		protected override bool CheckEndCondition() {
			if(!wasShown) {
				return false;
			}
			Explore model = Collection.GetObject<Explore>(tutorialActionId);
			if(model == null) {
				return true;
			}
			return !model.Amount.IsEmpty();
		}

		public override bool CanUse(string ID) {
			return ID == "rush";
		}

		public override void Begin() {
			base.Begin();
			BuildTapSequence();
			Show();
		}

		public override void Show() {
			base.Show();
			Game.ExploreView.Refresh();
			handTransform.gameObject.SetActive(true);
			handTransform.localScale = Vector3.zero;
			handTransform
				.DOScale(1f, 0.4f)
				.SetEase(Ease.OutBack)
				.SetDelay(0.5f)
				.OnComplete(() => {
					sequence.Play();
				});
		}

		private void LateUpdate() {
			if(hidden) return;
			RushStatView view = Game.ExploreView.HandleView.rushButton;
			// While the button is visible, the pop-in is restarted on any frame where neither the loop
			// nor a pop-in is running.
			if(view.shown && !sequence.IsPlaying() && !DOTween.IsTweening(handTransform)) {
				handTransform.gameObject.SetActive(true);
				handTransform.localScale = Vector3.zero;
				handTransform
					.DOScale(1f, 0.4f)
					.SetEase(Ease.OutBack)
					.SetDelay(0.5f)
					.OnComplete(() => {
						sequence.Play();
					});
			} else if(!view.shown) {
				wasShown = true;
			}
			handTransform.position = view.transform.position;
		}
	}
}
