/*
 * Guides the player to drag people onto the forage handle, and ends once the forage found by the
 * tutorial action id has a full amount. Begin waits, polling every half second, until the forage
 * view displays that forage before showing the hint. While the hint is shown, LateUpdate places
 * the hand between the people view and the handle according to lerp.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
	public class ForageTutorialPart : TutorialPart
	{
		public Forage _model;

		protected Forage model
		{
			get
			{
				if (_model == null)
				{
					_model = Collection.GetObject<Forage>(tutorialActionId);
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

			if (Game.ForageView.CurrentModel != model)
				StartCoroutine(WaitForShow());
			else
				Show();
		}

		IEnumerator WaitForShow()
		{
			while (Game.ForageView.CurrentModel != model)
			{
				yield return new WaitForSeconds(0.5f);
			}
			StopAllCoroutines();
			Show();
		}

		public override void Show()
		{
			base.Show();
			handTransform.gameObject.SetActive(true);
			handTransform.DOScale(1f, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
		}

		private void LateUpdate()
		{
			if (hidden)
				return;
			handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30, -15f, 0), Game.ForageView.HandleView.AnimationTarget.position + new Vector3(30, -20f, 0), lerp);
		}

		void OnPeopleCleared()
		{
			// The hint hides only once no people remain, and the listener is removed so later
			// clears do nothing.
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
