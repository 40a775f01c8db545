/*
 * Guides the player to open the forage panel and pick the location whose id is tutorialActionId,
 * and requires the selection to be made inside the forage group. It works like the explore
 * selection step. The differences are that the first Show waits until the forage view has a
 * current model, and that the hand sits directly on the target entry when the panel is open.
 */
using System.Collections;
using DriftwoodIsland.Data;
using DG.Tweening;
using UnityEngine;

namespace DriftwoodIsland.Tutorial {
	public class SelectForageTutorialPart : TutorialPart {
		[SerializeField] private int messageStepId = -1;
		private ForageView view;
		private bool panelOpened = false;

		public SelectForageTutorialPart() {

		}

		protected override bool CheckEndCondition() {
			if(Game.ForageView.CurrentModel == null) return false;
			return Game.ForageView.CurrentModel.Id == tutorialActionId;
		}

		public override bool CanOpen(string GROUP) {
			return GROUP == "forage";
		}

		public override bool MustSelectInGroup(string GROUP) {
			return GROUP == "forage";
		}

		public override void Begin() {
			base.Begin();
			if(view == null) {
				view = Game.ForageView.Get(Collection.GetObject<Forage>(tutorialActionId));
			}
			BuildTapSequence();
			if(Game.ForageView.CurrentModel == null) {
				StartCoroutine(WaitForShow());
			} else {
				Show();
			}
		}

		private IEnumerator WaitForShow() {
			// Polls twice a second with no timeout; the step stays hidden until the forage view
			// reports a current model.
			while(Game.ForageView.CurrentModel == null) {
				yield return new WaitForSeconds(0.5f);
			}
			StopAllCoroutines();
			Show();
		}

		public override void Show() {
			base.Show();
			panelOpened = Game.ForageView.IsOpen;
			SetMessage(Localization.Get(panelOpened ? messageTranslationId : messageStepId));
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
			bool newState = Game.ForageView.IsOpen;
			if(panelOpened != newState) {
				handTransform.DOKill();
				if(view == null) {
					view = Game.ForageView.Get(Collection.GetObject<Forage>(tutorialActionId));
				}
				// On each open or close change the loop is rewound and the hand's tweens are
				// killed. The new pop-in therefore starts from scale zero, and only its completion
				// restarts the loop. Opening waits 1 second before popping in; closing waits none.
				sequence.Rewind();
				panelOpened = newState;
				handTransform.localScale = Vector3.zero;
				handTransform
					.DOScale(1f, 0.4f)
					.SetEase(Ease.OutBack)
					.SetDelay(panelOpened ? 1 : 0)
					.OnComplete(() => {
						sequence.Play();
					});
				SetMessage(Localization.Get(panelOpened ? messageTranslationId : messageStepId));
				SetMessageOffset(20, panelOpened ? -100 : 0);
			}
			if(panelOpened) {
				if(view != null) {
					handTransform.position = view.transform.position;
				}
			} else {
				RectTransform target = Game.ForageView.HandleView.AnimationTarget;
				handTransform.position = target.position + new Vector3(30f, -20f, 0f);
			}
		}

		public override void End() {
			StopAllCoroutines();
			base.End();
		}
	}
}
