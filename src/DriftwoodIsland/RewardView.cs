/*
 * Dialog that shows a rewarded-video gem payout. AddReward rolls a gem amount from the global ad
 * settings, lists it as a pooled RewardItem and enables the claim button when the roll is
 * positive. Hide grants the pending gems through Claim before the panel shrinks, and OnHideEnd
 * then despawns the list and drops the roll.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PathologicalGames;
using System.Collections.Generic;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland {
    public class RewardView : DialogView {
        [SerializeField]
        private TextMeshProUGUI textInfo;

        private ScrollRect scrollRect;
        [SerializeField]
        private Button claimButton;

        /// <summary>
        /// Gem roll waiting to be granted; null means there is nothing left to claim.
        /// </summary>
        private ItemModifier claimGems;

        private List<RewardItem> items = new List<RewardItem>();

        protected override void Awake() {
            base.Awake();

            // base.Awake has hidden the dialog, so its children are inactive here.
            scrollRect = GetComponentInChildren<ScrollRect>(true);
        }

        public void UpdateView(RewardData rewardData) {
            try {

            }
            catch {
            }
        }
         

        public void AddReward(int AMOUNT) {
            // The amount comes from the shop's gem generator, fed with the minimum, maximum and
            // exponent ad settings.
            claimGems = ShopManager.instance.GenerateGems(GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_MIN), GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_MAX), GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_EXP));

            RewardItem item = PoolManager.Pools["views"].Spawn("RewardItem", scrollRect.content).GetComponent<RewardItem>();
            items.Add(item);
            item.SetAmount((int)claimGems.Current);

            // Keeps the info text below every spawned item in the scroll content.
            textInfo.transform.SetAsLastSibling();
            // A roll of zero leaves the claim button disabled.
            claimButton.enabled = claimGems.Current > 0;
        }
        public void Clear() {
            foreach (RewardItem item in items) {
                item.Remove();
            }
            items.Clear();
            claimButton.enabled = false;
            textInfo.gameObject.SetActive(false);
            // With the roll dropped, a later Claim shows the toast for localized string 211 and
            // grants nothing.
            claimGems = null;
        }

        public void Claim() {
            if (claimGems != null) {
                // Adds the roll to the gem resource as a gain, and the toast shows the same amount
                // cast to int.
                Collection.GetObject<Resource>("resource_gem").Change(new Change() { current = claimGems.Current }, ResourceChangeType.Gain, "Rewarded wideo");
                ToastView.AddToastMessage(string.Format(Localization.Get(212), (int)claimGems.Current), 2.5f);
                AudioController.Play("reward_collect");
                // Cleared so a second Claim cannot grant the same roll twice.
                claimGems = null;
            }
            else {
                ToastView.AddToastMessage(Localization.Get(211), 2.5f);
            }
        }
        public void OnClaimClick() {
            // Shade and back presses both route here, so all three close the dialog through the
            // base back handler.
            base.OnBackButtonClick();
        }
        protected override void OnShadeClick() {
            OnClaimClick();
        }
        protected override void OnBackButtonClick() {
            OnClaimClick();
        }
        protected override void OnNavigation(GameObject view) {
            if (view == this.gameObject) {
                Hide();
            }
        }

        public override void Show() {
            OnShowStart();

            RectTransform panel = transform as RectTransform;

            panel.DOKill();
            panel.sizeDelta = new Vector2(panel.sizeDelta.x, 0);
            // Grows from height 0 to 310 over half a second with an overshoot ease, then calls
            // OnShowEnd.
            panel.DOSizeDelta(new Vector2(panel.sizeDelta.x, 310), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
        }

        public override void Hide() {
            // Claim runs before Clear in OnHideEnd, so the pending roll is granted while it still
            // exists.
            Claim();

            OnHideStart();

            RectTransform panel = transform as RectTransform;
            panel.DOSizeDelta(new Vector2(panel.sizeDelta.x, 0), 0.5f).SetEase(Ease.InBack).SetDelay(0).OnComplete(OnHideEnd);


        }

        protected override void OnHideEnd() {
            base.OnHideEnd();

            // The items are despawned only after the shrink tween has finished.
            Clear();
        }
    }
}
