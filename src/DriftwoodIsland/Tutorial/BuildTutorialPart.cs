/*
 * Guides the player to drag people onto the build handle, and ends once the build found by the
 * tutorial action id has a full amount. Begin subscribes to people-cleared events and prepares the
 * drag sequence. It then shows the hint at once, or polls every half second until the build view
 * displays that build. While the hint is up, LateUpdate keeps the hand on the drag path; End stops
 * polling and unsubscribes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
	public class BuildTutorialPart : TutorialPart
	{
		public Build _model;

		protected Build model
		{
			get
			{
				// Resolved lazily and cached, so the lookup runs only while the field is null, and
				// a value assigned beforehand skips it.
				if (_model == null)
				{
					_model = Collection.GetObject<Build>(tutorialActionId);
				}
				return _model;
			}
		}

		protected override bool CheckEndCondition() { return model.Amount.IsFull(); }

		public override void Begin()
		{
			base.Begin();

			Game.PeopleView.OnPeopleCleared.AddListener(OnPeopleCleared);
			BuildDragSequence();

			if (Game.BuildView.CurrentModel != model)
				StartCoroutine(WaitForShow());
			else
				Show();
		}

		IEnumerator WaitForShow()
		{
			while (Game.BuildView.CurrentModel != model)
			{
				yield return new WaitForSeconds(0.5f);
			}
			StopAllCoroutines();
			Show();
		}

		public override void Show()
		{
			base.Show();
			message.transform.localPosition = new Vector3(0, 80, 0);
			handTransform.gameObject.SetActive(true);
			handTransform.DOScale(1f, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
		}

		private void LateUpdate()
		{
			// lerp selects the point on the path: at 0 the hand sits offset from the people view,
			// and at 1 it sits offset from the handle's animation target.
			handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30, -15f, 0), Game.BuildView.HandleView.AnimationTarget.position + new Vector3(30, -20f, 0), lerp);
		}

		void OnPeopleCleared()
		{
			if (Game.PeopleView.Total == 0)
			{
				Hide();
				Game.PeopleView.OnPeopleCleared.RemoveListener(OnPeopleCleared);
			}
		}

		public override void End()
		{
			StopAllCoroutines();
			Game.PeopleView.OnPeopleCleared.RemoveListener(OnPeopleCleared);
			base.End();
		}
	}
}
