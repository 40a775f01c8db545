/*
 * Teaches dragging a person onto a location: the hand slides from the people view to the handle of
 * whichever panel suits the current person. Both CanDeploy and LateUpdate make that choice by
 * comparing the person's FORAGE and EXPLORE skills, so the allowed drop and the animated path
 * agree. The step waits for the forage view to show the target forage, hides when the people view
 * reports zero people, and ends when that forage's Amount is non-empty.
 */
using System.Collections;
using DriftwoodIsland.Data;
using DG.Tweening;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Tutorial {
	public class SpreadWorkforceTutorialPart : TutorialPart {
		public Forage _modelForage;
		/// <summary>
		/// Looked up lazily from tutorialActionId and cached in the public field.
		/// </summary>
		protected Forage modelForage {
			get {
				if(_modelForage == null) {
					_modelForage = Collection.GetObject<Forage>(tutorialActionId);
				}
				return _modelForage;
			}
		}

		public SpreadWorkforceTutorialPart() {

		}

		protected override bool CheckEndCondition() {
			return !modelForage.Amount.IsEmpty();
		}

		public override bool CanDeploy(Location location, Person person) {
			// A null location passes. Otherwise, FORAGE 3 against EXPLORE 2 with a forage model
			// selected allows only Forage locations, while a tie allows only Explore.
			if(location == null) return true;
			Skill strength = Game.PeopleView.CurrentModel.FindSkill(SkillType.FORAGE);
			Skill intellect = Game.PeopleView.CurrentModel.FindSkill(SkillType.EXPLORE);
			if(strength.Current > intellect.Current && Game.ForageView.CurrentModel != null) {
				return location is Forage;
			} else {
				return location is Explore;
			}
		}

		public override void Begin() {
			base.Begin();
			Game.PeopleView.CycleTo(Collection.GetObject<Person>("person_robert"));
			Game.PeopleView.OnPeopleCleared.AddListener(OnPeopleCleared);
			BuildDragSequence();
			if(Game.ForageView.CurrentModel != modelForage) {
				StartCoroutine(WaitForShow());
			} else {
				Show();
			}
		}

		private IEnumerator WaitForShow() {
			while(Game.ForageView.CurrentModel != modelForage) {
				yield return new WaitForSeconds(0.5f);
			}
			StopAllCoroutines();
			Show();
		}

		public override void Show() {
			base.Show();
			handTransform.gameObject.SetActive(true);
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
			RectTransform target = null;
			if(Game.PeopleView.CurrentModel == null) return;
			Skill strength = Game.PeopleView.CurrentModel.FindSkill(SkillType.FORAGE);
			Skill intellect = Game.PeopleView.CurrentModel.FindSkill(SkillType.EXPLORE);
			if(strength.Current > intellect.Current && Game.ForageView.CurrentModel != null) {
				target = Game.ForageView.HandleView.AnimationTarget;
			} else if(Game.ExploreView.CurrentModel != null) {
				target = Game.ExploreView.HandleView.AnimationTarget;
			}
			if(target != null) {
				// The drag loop moves lerp from 0 to 1 and back, so at 0.5 the hand sits halfway
				// between the two offset points.
				handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30f, -15f, 0f), target.position + new Vector3(30f, -20f, 0f), lerp);
			}
		}

		private void OnPeopleCleared() {
			if(Game.PeopleView.Total == 0) {
				Hide();
				Game.PeopleView.OnPeopleCleared.RemoveListener(OnPeopleCleared);
			}
		}

		public override void End() {
			StopAllCoroutines();
			Game.PeopleView.OnPeopleCleared.RemoveListener(OnPeopleCleared);
			base.End();
		}
	}
}
