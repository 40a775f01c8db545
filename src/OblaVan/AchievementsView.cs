/*
 * Dialog that lists the visible achievements as pooled AchievementItem rows inside a scroll view.
 * Showing rebuilds the rows, and ShowDelayed also grows the panel height from 62 to 430 with an
 * overshoot tween after a delay. When a row reports completion, the whole list is rebuilt. Hiding
 * returns all rows to the pool and saves achievement state.
 */
using DG.Tweening;
using DriftwoodIsland.Logic;
using PathologicalGames;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland;

namespace OblaVan
{
	public class AchievementsView : DialogView
	{
		[SerializeField]
		private ScrollRect scrollRect;

		private List<AchievementItem> items = new List<AchievementItem>();

		public void ShowDelayed(float DELAY)
        {
			OnShowStart();

			// Killing running tweens first stops an earlier show or hide tween from fighting the
			// new size.
			rectTransform.DOKill();
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 62);

			rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 430), 0.5f).SetDelay(DELAY).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
        }

		protected override void OnShowStart()
        {
			AddItems();

			base.OnShowStart();
        }

        protected override void OnHideEnd()
        {
            base.OnHideEnd();

			ClearItems();
			AchievementManager.instance.Save();
		}

		private void AddItems()
        {
			// Rows are cleared first, so repeated calls never duplicate entries.
			ClearItems();
			List<Achievement> achievements = AchievementManager.instance.achievements;
			for(int i = 0; i < achievements.Count; i++)
            {
				Achievement achievement = achievements[i];
				if (!achievement.IsVisible) { continue; }

				// Rows come from the "views" pool and are parented to the scroll content.
				AchievementItem item = PoolManager.Pools["views"].Spawn("AchievementItem", scrollRect.content).GetComponent<AchievementItem>();
				item.OnComplete.AddListener(OnAchievementComplete);
				item.Init(achievement);
				items.Add(item);
            }
			SettingsButton.UpdateAchievementCounter();
        }

		private void OnAchievementComplete()
        {
			AddItems();
		}

		private void ClearItems()
        {
			foreach (AchievementItem item in items)
			{
				item.OnComplete.RemoveListener(OnAchievementComplete);
				item.Destroy();
				PoolManager.Pools["views"].Despawn(item.transform);
			}
			items.Clear();
		}
	}
}
