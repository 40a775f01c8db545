/*
 * Shows one achievement as a list row and lets the player claim its reward. Init binds the row to
 * an Achievement, subscribes to its OnUpdate event, fills the localized title and description,
 * then renders once. Each later update from the achievement reruns the same rendering, which picks
 * one of three states (in progress, ready to claim, claimed) and shows the matching holders, bar
 * and stars. Claiming grants gems and tells the achievement, and an update that arrives with both
 * flags set makes the row raise OnComplete. Destroy drops the subscription before the row is
 * reused.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AchievementItem : UIBehaviour
{
	[Header("Description")]
	[SerializeField]
	private TextMeshProUGUI textTitle;
	[SerializeField]
	private TextMeshProUGUI textDescription;
	[SerializeField]
	private TextMeshProUGUI textBar;
	[SerializeField]
	private RectTransform barFull;
	[SerializeField]
	private RectTransform barEmpty;

	[SerializeField]
	[Header("Status")]
	private Image[] stars;
	[SerializeField]
	private TextMeshProUGUI textReward;
	[SerializeField]
	private TextMeshProUGUI textClaim;

	[Header("Holders")]
	[SerializeField]
	private RectTransform holderReward;
	[SerializeField]
	private RectTransform holderClaim;
	[SerializeField]
	private RectTransform holderComplete;
	[SerializeField]
	private RectTransform holderBar;

	private Achievement achievement;
	public void Init(Achievement ACHIEVEMENT)
    {
		achievement = ACHIEVEMENT;
		achievement.OnUpdate.AddListener(OnUpdate);

		textTitle.text = Localization.Get(achievement.titleTranslationId);
		// The description is a format string whose {0} receives the target count, e.g. "Collect
		// {0} shells" with a target of 5 reads "Collect 5 shells".
		textDescription.text = string.Format(Localization.Get(achievement.descriptionTranslationId), achievement.counterTarget);

		OnUpdate(false, false);
    }

	private void OnUpdate(bool COMPLETED, bool CLAIMED)
    {
		// The three flags split the state into not yet completed, completed but unclaimed, and
		// completed and claimed; exactly one of them is true.
		bool preCompleted = !achievement.IsCompleted;
		bool isCompleted = !preCompleted && !achievement.IsClaimed;
		bool isClaimed = !preCompleted && !isCompleted;
		// The bar appears only while in progress and only when the target is above 1, so a
		// one-step achievement never shows a 0/1 bar.
		bool canShowBar = !isClaimed && achievement.counterTarget > 1 && !isCompleted;

		holderComplete.gameObject.SetActive(isClaimed);
		holderClaim.gameObject.SetActive(isCompleted);
		holderReward.gameObject.SetActive(preCompleted);
		holderBar.gameObject.SetActive(canShowBar);

		if(preCompleted)
        {
			textReward.text = string.Format("{0}", achievement.reward);
        }

		if(canShowBar)
        {
			textBar.text = string.Format("{0}/{1}", Mathf.FloorToInt(achievement.counter), Mathf.FloorToInt(achievement.counterTarget));
			Canvas.ForceUpdateCanvases();
			// Progress is clamped to 0..1, so a counter of 3 out of 4 gives an anchor of 0.75 and
			// overshooting the target never stretches the bar past full width.
			barFull.anchorMax = new Vector2(Mathf.Clamp01(achievement.Progress), barFull.anchorMax.y);
		}

		if(isCompleted)
        {
			textClaim.text = string.Format("{0}", achievement.reward);
        }

		// Once completed, the star count switches to starsCompleted; star image i is shown when i
		// is below that count.
		int starsTarget = achievement.IsCompleted ? achievement.starsCompleted : achievement.stars;
		for(int i = 0; i < stars.Length; i++)
        {
			stars[i].gameObject.SetActive(starsTarget > i);
        }

		// OnComplete fires only when the update carries both flags, not on ordinary progress
		// updates.
		if(COMPLETED && CLAIMED)
        {
			OnComplete.Invoke();
        }
	}

	public void OnClaimReward()
    {
		// The reward amount is added to the gem resource before the achievement is marked as
		// claimed.
		DriftwoodIsland.Logic.ItemExtension.Change(DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Resource>("resource_gem"), new DriftwoodIsland.Data.Change() { current = achievement.reward }, DriftwoodIsland.Logic.ResourceChangeType.Gain, null, null);
		achievement.ClaimReward();
		AudioController.Play("reward_collect");
	}

	public void OnClick()
	{
	}

	public UnityEvent OnComplete = new UnityEvent();

	public void Destroy()
    {
		// A second call does nothing, because the achievement reference is cleared after
		// unsubscribing.
		if (achievement != null)
		{
			achievement.OnUpdate.RemoveListener(OnUpdate);
			achievement = null;
		}
    }
}
