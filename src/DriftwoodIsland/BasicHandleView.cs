/*
 * A view for a single location that forwards pointer-down events and keeps a rush button in step
 * with the location's work. Each frame it shows the button while the location is busy and hides it
 * otherwise. When the model changes, the button's Rush and Calculate callbacks are bound to this
 * view. A rush spends the modifier on the item amount, rushes the work, reports analytics, and
 * refreshes the affected views. The rush cost comes from the shop and is halved when the cook
 * book's version override asks for it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland {
    public class BasicHandleView<T> : ContainerView<T>, IPointerDownHandler where T : DriftwoodIsland.Data.Location {
        /// <summary>
        /// Set by an owner to receive pointer-down events; nothing happens when it is unset.
        /// </summary>
        public UnityAction<PointerEventData> onDown;
        
        [Header("View")]
        protected RectTransform rectTransform;
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected RectTransform statsContainer;
        protected Stats mainStats;
        protected Stats changableStats;
        protected int numOfPeople;
        [SerializeField] protected PeopleStatView peopleView;
        [SerializeField] protected RectTransform peopleContainer;
        [SerializeField] public RushStatView rushButton;

        [Header("Empty Handle")]
        [SerializeField] protected EmptyHandleView emptyHandle;

        [Header("Bounceback")]
        [SerializeField] private float bounceBackDuration;
        [SerializeField] private Vector2 bounceBackDistance;

        public virtual void OnPointerDown(PointerEventData eventData) {
            if (onDown != null) onDown.Invoke(eventData);
        }

        public virtual EmptyHandleView EmptyHandle {
            get {
                return emptyHandle;
            }
        }

        public virtual RectTransform AnimationTarget {
            get {
                return transform as RectTransform;
            }
        }

        public override T Model {
            get {
                return base.Model;
            }
            set {
                base.Model = value;
            }
        }

        public PeopleStatView PeopleStatView {
            get {
                return peopleView;
            }
        }

        protected override void Awake() {
            rectTransform = transform as RectTransform;
        }

        /// <summary>
        /// Clear runs before the Stats objects exist on the first Init, which is why Clear checks
        /// them for null. On later calls the old stats are cleared and then replaced.
        /// </summary>
        public override void Init() {
            base.Init();
            Clear();
            mainStats = new Stats(statsContainer);
            changableStats = new Stats(statsContainer);
        }

        /// <summary>
        /// The shown flag stops Show or Hide from being called again on every frame while the state
        /// is unchanged.
        /// </summary>
        protected virtual void Update() {
            if(model == null || rushButton == null) { return; }
            if(model.IsBusyWorking()) {
                if (!rushButton.shown) { rushButton.Show(); };
            } else {
                if(rushButton.shown) { rushButton.Hide(); };
            }
        }

        public override void Clear() {
            base.Clear();

            if (mainStats != null) {
                mainStats.Clear();
            }
            if (changableStats != null) {
                changableStats.Clear();
            }
        }

        public virtual void BounceBack() {
            // DOComplete ends any running tween on the rect first, so punches do not stack and
            // drift from the rest position. The punch uses 10 vibrations and elasticity 1.
            rectTransform.DOComplete();
            rectTransform.DOPunchAnchorPos(bounceBackDistance, bounceBackDuration, 10, 1f, false);
        }

        /// <summary>
        /// The item's amount is changed by the modifier's result before the work is rushed. The
        /// gems-spent event receives the absolute value of the floored cost, and the economy event
        /// receives the cost as computed.
        /// </summary>
        private void OnRush(ItemModifier itemModifier) {
            itemModifier.Item.Amount.Change(itemModifier.Add());
            Work.Rush(model);
            int cost = Mathf.FloorToInt(itemModifier.Add().current);

            // Analytics
            AnalyticsManager.GemsSpent("rush", model.Id, Mathf.Abs(cost));
            AnalyticsManager.EconomyTransaction("Rush Button", string.Format("{0} resource_gem, + rush work on location", cost), cost, "Rush Button");

            // Refreshes every view the game reports as depending on this location, then the
            // resource display and the button.
            List<BasicView> views = Game.GetGroupsToBeRefreshed(new List<DriftwoodIsland.Data.Base>() { model });
            foreach (BasicView view in views) {
                view.Refresh();
            }
            Game.ResourcesView.Refresh();
            if (rushButton != null) {
                rushButton.Refresh();
            }
        }

        /// <summary>
        /// Half uses CalculateHalfCost. Full, Promotional, a missing override, or any other rush
        /// type all fall back to CalculateRushCost.
        /// </summary>
        private ItemModifier OnCalculateRush() {
            if (Collection.CookBook.VersionOverride != null) {
                switch (Collection.CookBook.VersionOverride.RushType) {
                    case RushType.Full:
                        return ShopManager.instance.CalculateRushCost(model);

                    case RushType.Promotional:
                        return ShopManager.instance.CalculateRushCost(model);

                    case RushType.Half:
                        return ShopManager.instance.CalculateHalfCost(model);
                }
            }
            return ShopManager.instance.CalculateRushCost(model); ;
        }

        public override void OnModelChange() {
            base.OnModelChange();
            if(rushButton != null && model != null) {
                rushButton.Rush = this.OnRush;
                rushButton.Calculate = this.OnCalculateRush;
                rushButton.Refresh();
            }
            // When the location is occupied but no work entry is found for it, the assignment is
            // added, rushed and ticked at once.
            if(model != null && model.IsOccupied() && Work.Find(model) == null) {
                Work.Add(model.Assignment, true);
                Work.Rush(model.Assignment);
                Work.Tick();
            }
        }
    }
}
