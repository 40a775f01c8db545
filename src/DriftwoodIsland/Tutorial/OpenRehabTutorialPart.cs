/*
 * Points a hand at the rehab entry, then walks the player through the shop's person section and
 * back out. The step ends once the rehab has been opened and the shop is closed again. Each frame,
 * LateUpdate picks a mode from the shop state and repositions the hand. When the mode changes, it
 * replays the hand's pop-in and swaps the message.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Tutorial
{
    public class OpenRehabTutorialPart : TutorialPart
    {
        [SerializeField] int messageStepId = -1;

        private bool rehabOpened;
        private Transform targetTab;
        /// <summary>
        /// 0 means the shop is closed; 1 means it shows person items, with the hand mirrored on the
        /// close button; 2 means it shows another category, with the hand on the person tab. It
        /// starts at 0, matching the message set in Show.
        /// </summary>
        private int mode;

        protected override bool CheckEndCondition()
        {
            Game.PeopleView.Refresh();
            return rehabOpened && !Game.ShopView.gameObject.activeSelf;
        }

        public override void Begin()
        {
            base.Begin();
            BuildTapSequence();
            Show();
        }

        public override void Show()
        {
            base.Show();
            SetMessage(Localization.Get(!Game.ShopView.gameObject.activeSelf ? messageStepId : messageTranslationId));
            handTransform.gameObject.SetActive(true);
            handTransform.localScale = Vector3.zero;
            handTransform.DOScale(1f, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
        }

        private void LateUpdate()
        {
            if (hidden)
                return;

            int mode = this.mode;
            if (!Game.ShopView.gameObject.activeSelf)
            {
                mode = 0;
                handTransform.position = Game.RehabView.AnimationTarget.position + new Vector3(16, -16, 0);
            }
            else if (Game.ShopView.IsOpen(ShopItemType.Person))
            {
                rehabOpened = true;
                handTransform.position = Game.ShopView.closeButton.transform.position;
                mode = 1;
            }
            else
            {
                rehabOpened = true;
                if (targetTab == null)
                    targetTab = Game.ShopView.personCategory.Tab.transform;
                if (targetTab != null)
                    handTransform.position = targetTab.position;
                mode = 2;
            }

            // On a mode change the running tweens are killed and the sequence is rewound so the
            // hand pops in fresh. Mode 0 then uses the step message and the other modes use the
            // base message.
            if (this.mode != mode)
            {
                handTransform.DOKill();
                sequence.Rewind(true);
                handTransform.localScale = Vector3.zero;
                handTransform.DOScale(mode == 1 ? new Vector3(-1f, 1f, 1f) : Vector3.one, 0.4f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(() => sequence.Play());
                this.mode = mode;
                SetMessage(Localization.Get(this.mode == 0 ? messageStepId : messageTranslationId));
            }
        }
    }
}
