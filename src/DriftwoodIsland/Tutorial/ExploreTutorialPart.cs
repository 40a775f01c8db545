/*
 * Guides the player to drag people onto an explore location's handle, and ends on one of three
 * conditions chosen by the serialized flags. Begin subscribes to people-cleared events, prepares
 * the drag sequence, and shows the hint either at once or after showDelay seconds. LateUpdate
 * moves the hand along the drag path only while the hint is visible, and End cancels a pending
 * delay and unsubscribes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
	public class ExploreTutorialPart : TutorialPart
	{
		[SerializeField] float showDelay;
		[SerializeField] bool completeOnStartExplore;
		[SerializeField] bool completeOnFinishExplore;

		protected override bool CheckEndCondition()
		{
			// The start flag wins over the finish flag. With both off, the step ends as soon as
			// the discover amount is no longer empty, so a partial discovery is enough.
			if (completeOnStartExplore)
			{
				return Collection.GetObject<Explore>(tutorialActionId).IsBusyWorking();
			}
			else if (completeOnFinishExplore)
			{
				return Collection.GetObject<Explore>(tutorialActionId).Discover.Amount.IsFull();
			}
			else
			{
				return !Collection.GetObject<Explore>(tutorialActionId).Discover.Amount.IsEmpty();
			}
		}

		public override void Begin()
		{
			base.Begin();

			Game.PeopleView.OnPeopleCleared.AddListener(OnPeopleCleared);
			BuildDragSequence();

			// PROLONG SHOW DELAY
			if (showDelay > 0f)
				StartCoroutine(WaitForShow());
			else
				Show();
		}

		IEnumerator WaitForShow()
		{
			yield return new WaitForSeconds(showDelay);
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
			handTransform.position = Vector3.Lerp(Game.PeopleView.transform.position + new Vector3(30, -15f, 0), Game.ExploreView.HandleView.AnimationTarget.position + new Vector3(30, -20f, 0), lerp);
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
