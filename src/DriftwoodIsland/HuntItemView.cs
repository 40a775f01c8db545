/*
 * Shows the hunt location as a map tile whose look follows hunt state events rather than the
 * location model. Init subscribes SetState to HuntManager state changes, and Clear unsubscribes.
 * Each model change resets the tile to the offline state. Refresh only positions the tile and
 * animates the selector. Pointer input is ignored unless Hourglass.IsEnforced is true.
 */
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace DriftwoodIsland
{
    public class HuntItemView : ExploreView
    {
        private HuntExplore huntExplore;

        [Header("Hunt")]
        [SerializeField]
        private Image enemyImage;
        [SerializeField]
        private RushStatView rushStatView;
        [SerializeField]
        private TextMeshProUGUI timerText;
        [SerializeField]
        private Image timerIcon;

        [SerializeField]
        private FrameAnimation leftFlame;
        [SerializeField]
        private FrameAnimation rightFlame;

        /// <summary>
        /// Clicks pass to the base only while Hourglass.IsEnforced holds.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!Hourglass.IsEnforced)
                return;

            base.OnPointerClick(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!Hourglass.IsEnforced)
                return;

            base.OnPointerDown(eventData);
        }

        /// <summary>
        /// Replaces the base Init. The subscription stays until Clear.
        /// </summary>
        public override void Init()
        {
            HuntManager.onStateChange.AddListener(this.SetState);
        }

        public override void OnModelChange()
        {
            base.OnModelChange();
            if (model == null)
            {
                return;
            }
            huntExplore = (model as HuntExplore);

            if (huntExplore != null)
            {
                this.Slot = huntExplore.GetSlotBySlotId();
            }
            // Resets the look to the offline state until the next state event arrives.
            SetState(HuntState.Offline);
        }

        /// <summary>
        /// Replaces the base Refresh entirely. Unlike the base, it sets position but not size and
        /// draws no icons or people badge. It returns without touching the tile when no slot is
        /// found.
        /// </summary>
        public override void Refresh()
        {
            if (this.Slot == null)
                this.slot = this.model.GetSlotBySlotId();

            if (this.Slot != null)
            {
                this.rectTransform.anchoredPosition = new Vector2(Mathf.Round(this.Slot.PosX), Mathf.Round(this.Slot.PosY));
            }
            else
                return;

            if (!this.gameObject.activeSelf)
                this.gameObject.SetActive(true);

            if (selected)
            {
                if (!this.selector.gameObject.activeSelf)
                {
                    this.selector.gameObject.SetActive(true);
                    this.selector.sizeDelta = new Vector2(10f, 12f);
                }
                if (!DG.Tweening.DOTween.IsTweening(this.selector))
                    this.selector.DOSizeDelta(new Vector2(16f, 18f), 0.4f).SetEase<DG.Tweening.Tweener>(Ease.InOutSine).SetLoops<DG.Tweening.Tweener>(-1, LoopType.Yoyo);
            }
            else
            {
                this.selector.DOKill();
                if (this.selector.gameObject.activeSelf)
                {
                    this.selector.gameObject.SetActive(false);

                }
            }
        }

        /// <summary>
        /// Applies one hunt state. When the state carries data, the enemy portrait is loaded from
        /// its person first. None shows the discover sprite and a localized label without the timer
        /// icon. Waiting adds the timer icon and the remaining time. Active and Over add flames,
        /// the enemy portrait and the fight sprite. Other types change only the portrait.
        /// </summary>
        public void SetState(HuntState state)
        {
            Log.log(this, state.Type);

            // The portrait sprite is updated whenever data is present, even for states that hide
            // the portrait.
            if(state.Data != null)
            {
                Person person = Collection.GetObject<Person>(state.Data.Enemy.Id);
                enemyImage.sprite = Collection.GetIcon<Person>(person);
            }

            switch (state.Type)
            {
                case HuntStateType.None:
                    if(leftFlame.gameObject.activeSelf)
                        leftFlame.gameObject.SetActive(false);
                    if(rightFlame.gameObject.activeSelf)
                        rightFlame.gameObject.SetActive(false);
                    this.image.overrideSprite = this.discover;
                    if(this.enemyImage.gameObject.activeSelf)
                        this.enemyImage.gameObject.SetActive(false);
                    timerText.text = Localization.Get(677).ToUpper();
                    if (this.timerIcon.gameObject.activeSelf)
                        this.timerIcon.gameObject.SetActive(false);
                    break;
                case HuntStateType.Waiting:
                    if(leftFlame.gameObject.activeSelf)
                        leftFlame.gameObject.SetActive(false);
                    if(rightFlame.gameObject.activeSelf)
                        rightFlame.gameObject.SetActive(false);
                    this.image.overrideSprite = this.discover;
                    if (this.enemyImage.gameObject.activeSelf)
                        this.enemyImage.gameObject.SetActive(false);
                    if (!this.timerIcon.gameObject.activeSelf)
                        this.timerIcon.gameObject.SetActive(true);
                    this.timerText.text = DisplayUtil.ToString(state.TimeRemaining, false, true);
                    break;
                case HuntStateType.Active:
                    if(!leftFlame.gameObject.activeSelf)
                        leftFlame.gameObject.SetActive(true);
                    if(!rightFlame.gameObject.activeSelf)
                        rightFlame.gameObject.SetActive(true);
                    this.image.overrideSprite = this.fight;
                    if (!this.enemyImage.gameObject.activeSelf)
                        this.enemyImage.gameObject.SetActive(true);
                    if (!this.timerIcon.gameObject.activeSelf)
                        this.timerIcon.gameObject.SetActive(true);
                    this.timerText.text = DisplayUtil.ToString(state.TimeRemaining, false, true);
                    break;
                case HuntStateType.Over:
                    if(!leftFlame.gameObject.activeSelf)
                        leftFlame.gameObject.SetActive(true);
                    if(!rightFlame.gameObject.activeSelf)
                        rightFlame.gameObject.SetActive(true);
                    this.image.overrideSprite = this.fight;
                    if (!this.enemyImage.gameObject.activeSelf)
                        this.enemyImage.gameObject.SetActive(true);
                    if (!this.timerIcon.gameObject.activeSelf)
                        this.timerIcon.gameObject.SetActive(true);
                    this.timerText.text = DisplayUtil.ToString(state.TimeRemaining, false, true);
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes from state events before the base clean-up.
        /// </summary>
        public override void Clear()
        {
            HuntManager.onStateChange.RemoveListener(this.SetState);
            base.Clear();
        }
    }
}
