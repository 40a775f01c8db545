/*
 * Guides the player to open the explore panel and pick the location whose id is tutorialActionId.
 * LateUpdate watches the panel's open state each frame. On a change it restarts the hand pop-in,
 * swaps the message between messageStepId (closed) and messageTranslationId (open), and moves the
 * hand between the panel handle and the target entry. A positive showDelay defers the first Show
 * through a coroutine.
 */
using System.Collections;
using DriftwoodIsland.Data;
using DG.Tweening;
using UnityEngine;

namespace DriftwoodIsland.Tutorial {
	public class SelectExploreTutorialPart : TutorialPart {
		[SerializeField] private float showDelay;
		[SerializeField] private int messageStepId = -1;

		private ExploreView view;
		private bool panelOpened = false;

		public SelectExploreTutorialPart() {

		}

		/// <summary>
		/// No selected model yet means the step is still running.
		/// </summary>
		protected override bool CheckEndCondition() {
			if(Game.ExploreView.CurrentModel == null) return false;
			return Game.ExploreView.CurrentModel.Id == tutorialActionId;
		}

		public override bool CanOpen(string ID) {
			return ID == "explore";
		}

		public override void Begin() {
			base.Begin();
			// The entry view is looked up once and cached; LateUpdate retries the lookup if it is
			// still null here.
			if(view == null) {
				view = Game.ExploreView.Get(Collection.GetObject<Explore>(tutorialActionId));
			}
			BuildTapSequence();
			if(showDelay > 0) {
				StartCoroutine(WaitForShow());
			} else {
				Show();
			}
		}

		private IEnumerator WaitForShow() {
			yield return new WaitForSeconds(showDelay);
			StopAllCoroutines();
			Show();
		}

		public override void Show() {
			base.Show();
			panelOpened = Game.ExploreView.IsOpen;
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
			bool newState = Game.ExploreView.IsOpen;
			if(panelOpened != newState) {
				handTransform.DOKill();
				if(view == null) {
					view = Game.ExploreView.Get(Collection.GetObject<Explore>(tutorialActionId));
				}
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
				SetMessageOffset(panelOpened ? 60 : 20);
			}
			if(panelOpened) {
				if(view != null) {
					// Points at a spot a quarter of the entry's size right of and below its
					// centre, in its local space: a 200x100 rect centred on 0 gives local (50,
					// -25).
					RectTransform rect = view.transform as RectTransform;
					Rect r = rect.rect;
					handTransform.position =
						view.transform.TransformPoint(r.center.x + r.size.x * 0.25f, r.center.y - r.size.y * 0.25f, 0f);
				}
			} else {
				RectTransform target = Game.ExploreView.HandleView.AnimationTarget;
				handTransform.position = target.position + new Vector3(30f, -20f, 0f);
			}
		}

		public override void End() {
			StopAllCoroutines();
			base.End();
		}
	}
}
