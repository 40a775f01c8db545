/*
 * Schedules eight value packs as a staggered series of discount windows, shows the currently
 * discounted pack on a button and in a pop-up view, keeps one shop entry per unbought pack, and
 * starts store purchases. Load starts the UpdateTime coroutine, which waits until the game is
 * ready and the new buyer pack flag is on. It then calls ResetTimers once to assign start and end
 * times, and after that calls UpdateContent in a loop. UpdateContent recomputes each pack's flags
 * from those times, saves them, syncs the shop item and refreshes the button. The pack list built
 * in Awake is shared by every method, and its order sets the order of the discount windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland.Logic {
    public class ValuePackManager : MonoBehaviour {

        [SerializeField, Header("Shop")]
        private RectTransform shopContainer;
        [SerializeField, Header("Button")]
        private ValuePackButton button;
        [SerializeField, Header("View")]
        private ValuePackView view;
        [SerializeField, Header("Data")]
        private ValuePackOneData valuePackOne;
        [SerializeField]
        private ValuePackTwoData valuePackTwo;
        [SerializeField]
        private ValuePackThreeData valuePackThree;
        [SerializeField]
        private ValuePackFourData valuePackFour;
        [SerializeField]
        private ValuePackFiveData valuePackFive;
        [SerializeField]
        private ValuePackSixData valuePackSix;
        [SerializeField]
        private ValuePackSevenData valuePackSeven;
        [SerializeField]
        private ValuePackEightData valuePackEight;

        /// <summary>
        /// Filled once in Awake in the order one to eight. Calculate offsets each unbought pack's
        /// window by its position among the unbought ones, so this order is the schedule order.
        /// </summary>
        private readonly List<ValuePackData> list = new List<ValuePackData>();

        /// <summary>
        /// Set by UpdateContent to the last pack in list order whose discount window is open, or
        /// null when none is.
        /// </summary>
        private ValuePackData discountedPack;

        /// <summary>
        /// Cleared the first time the discount view opens on its own, so the automatic pop-up
        /// happens at most once per manager instance.
        /// </summary>
        private bool autoShowDiscountedWindow = true;

        /// <summary>
        /// Both waits are cached and reused on each pass of UpdateTime: 60 seconds while at least a
        /// whole hour of the discount remains, 1 second otherwise.
        /// </summary>
        private WaitForSeconds _waitMin = new WaitForSeconds(60);
        private WaitForSeconds _waitSec = new WaitForSeconds(1);

        /// <summary>
        /// Set in Awake, so the last manager to wake overwrites it.
        /// </summary>
        public static ValuePackManager instance;

        public List<ValuePackData> List {
            // Returns a copy, so callers cannot add or remove packs from the schedule.
            get { return list.ToList(); }
        }

        // Core.

        void Awake() {
            instance = this;
            list.Add(valuePackOne);
            list.Add(valuePackTwo);
            list.Add(valuePackThree);
            list.Add(valuePackFour);
            list.Add(valuePackFive);
            list.Add(valuePackSix);
            list.Add(valuePackSeven);
            list.Add(valuePackEight);
            // The button passes the pack it was clicked with to View, and the view's buy event
            // routes its pack to Buy.
            button.onClick.AddListener(View);
            view.onBuy.AddListener(Buy);
        }

        void OnEnable() {
        }

        void OnDisable() {
        }

        // Load when the game is ready.

        public void Load() {
            // Stopping by name before starting means repeated Load calls leave a single timer loop
            // running. Unity's string-based StopCoroutine only stops coroutines that were started
            // by name, which is why both calls use the string.
            StopCoroutine("UpdateTime");
            StartCoroutine("UpdateTime");
        }

        // Set up the value packs.

        public void ResetTimers(bool force = false) {
            // Init runs on each pack before any scheduling reads its settings.
            for (int i = 0; i < list.Count; i++) {
                list[i].Init();
            }
            int seconds = 0;
            int restDelay = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_REPEAT_CYCLE_DELAY);
            // Unforced, the cycle is anchored at the stored start of the first unbought pack;
            // forced, it is anchored at now.
            DateTime now = force ? Hourglass.ProjectedNow : FindStart();
            // This unforced pass schedules only the packs still marked new. It returns the length
            // of one cycle over all unbought packs.
            seconds = Calculate();
            // If the whole cycle plus the repeat delay has already passed, every unbought pack is
            // rescheduled from now. Example: three unbought packs with a 3600 s duration and a 600
            // s delay give 12600 s. With an 86400 s repeat delay, a first start more than 99000 s
            // ago forces a new cycle.
            if (now.AddSeconds(seconds).AddSeconds(restDelay) < Hourglass.ProjectedNow) {
                force = true;
            }
            // Forced, this rewrites the windows of all unbought packs. Unforced, the packs handled
            // by the first pass are no longer marked new.
            Calculate(force);
        }

        // Find the starting point.

        private DateTime FindStart() {
            // Falls back to now when every pack is bought.
            DateTime start = Hourglass.ProjectedNow;
            for (int i = 0; i < list.Count; i++) {
                // Loads settings for each pack it scans and stops at the first unbought one.
                list[i].Load();
                if (list[i].settings.isBought) { continue; }
                start = list[i].settings.start;
                break;
            }
            return start;
        }

        // Calculates the timers.

        private int Calculate(bool force = false) {
            // Running offset: each unbought pack adds one discount duration plus one discount
            // delay, whether or not it was rescheduled, and bought packs add nothing, so they
            // leave no gap.
            int seconds = 0;
            int discountDuration = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_DISCOUNT_DURATION);
            int restDelay = GlobalSettings.GetValue(GlobalSettings.Category.VALUE_PACK_DISCOUNT_DELAY);
            for (int i = 0; i < list.Count; i++) {
                ValuePackData data = list[i];
                data.Load();
                if (data.settings.isBought) { continue; }
                if (data.settings.isNew || force) {
                    data.settings.isNew = false;
                    // Example: with a 3600 s duration and a 600 s delay, the first unbought pack
                    // starts now, the second at now + 4200 s and the third at now + 8400 s.
                    data.settings.start = Hourglass.ProjectedNow + TimeSpan.FromSeconds(seconds);

                    data.settings.duration = TimeSpan.FromSeconds(discountDuration);
                    data.settings.end = data.settings.start + data.settings.duration;
                    // This only ever turns isReset on, so a forced pass marks each pack it
                    // reschedules.
                    if (force && !data.settings.isReset) {
                        data.settings.isReset = force;
                    }
                    list[i].Save();
                }
                seconds += restDelay + discountDuration;
            }
            return seconds;
        }

        // Return the value pack data that matches the sku.

        public ValuePackData GetValuePackBySku(string sku) {
            // Returns the first pack in list order whose SkuList contains the sku, or null if none
            // does.
            foreach (ValuePackData valuePack in list) {
                foreach (string id in valuePack.SkuList) {
                    if (id == sku) {
                        return valuePack;
                    }
                }
            }
            return null;
        }

        // Return the value pack data that matches the name.

        public ValuePackData GetValuePackByName(string name) {
            // Exact string match on BundleName; the first match wins, and null is returned if none
            // matches.
            foreach (ValuePackData valuePack in list) {
                if (valuePack.BundleName == name) {
                    return valuePack;
                }
            }
            return null;
        }

        // actions.

        public void View(ValuePackData valuePackData) {
            Log.log(this, "view current");
            // Set up the pack view from the template.
            ValuePackContent content = Instantiate(valuePackData.contentPrefab);
            view.Show(content, valuePackData);
        }

        public void Buy(ValuePackData valuePackData) {
            print(valuePackData);
            BillingManager.instance.Purchase(valuePackData.Sku);
        }

        // Shop

        public ValuePackShopItem AddShopItem(ValuePackShopItem prefab) {
            // Returns null for a missing prefab, which UpdateShopItem checks before wiring events.
            if (prefab == null) { return null; }
            GameObject go = Instantiate(prefab.gameObject);
            ValuePackShopItem instance = go.GetComponent<ValuePackShopItem>();
            // Parenting with worldPositionStays false keeps the prefab's local layout under the
            // container.
            instance.transform.SetParent(shopContainer, false);
            // The container is shown once it holds any item, and RemoveShopItem hides it again
            // when the last item goes.
            if (shopContainer.childCount > 0) {
                shopContainer.gameObject.SetActive(true);
            }
            return instance;
        }

        public void RemoveShopItem(ValuePackShopItem instance) {
            if (instance == null) { return; }
            instance.onBuy.RemoveAllListeners();
            instance.onMore.RemoveAllListeners();
            // DestroyImmediate removes the child now, so the childCount check below already sees
            // it gone; a deferred Destroy would still count it this frame.
            DestroyImmediate(instance.gameObject);
            if (shopContainer.childCount == 0) {
                shopContainer.gameObject.SetActive(false);
            }
        }

        public void UpdateShopItem(ValuePackData valuePackData) {
            // Packs without a shop prefab never get a shop entry.
            if (valuePackData.shopItemPrefab == null) { return; }

            // Three steps in order: create and wire an entry for an unbought pack that has none,
            // refresh that entry while the pack is unbought, and remove it once the pack is
            // bought.
            if (valuePackData.shopItem == null && !valuePackData.settings.isBought) {
                valuePackData.shopItem = AddShopItem(valuePackData.shopItemPrefab);
                if (valuePackData.shopItem != null) {
                    // Removing each handler before adding it keeps it registered only once on the
                    // item.
                    valuePackData.shopItem.onBuy.RemoveListener(Buy);
                    valuePackData.shopItem.onBuy.AddListener(Buy);
                    valuePackData.shopItem.onMore.RemoveListener(View);
                    valuePackData.shopItem.onMore.AddListener(View);
                }
            }

            if (valuePackData.shopItem != null && !valuePackData.settings.isBought) {
                valuePackData.shopItem.UpdateContent(valuePackData);
            }

            if (valuePackData.shopItem != null && valuePackData.settings.isBought) {
                RemoveShopItem(valuePackData.shopItem);
                valuePackData.shopItem = null;
            }
        }

        // Timer that updates the button and the value.

        private bool CheckConditions() {
            // Both must hold before UpdateTime schedules anything.
            return Game.IsReady && Collection.GameData.World.UseNewBuyerPack;
        }

        private IEnumerator UpdateTime() {

            yield return new WaitUntil(CheckConditions);

            ResetTimers();

            while (true) {

                TimeSpan diffToEnd = UpdateContent();

                // Example: 1 h 30 min left floors to 1 hour, so the next update comes 60 s later;
                // 59 min floors to 0, so updates run every second. With no open discount, the 3
                // hour default keeps the 60 s wait.
                yield return Mathf.FloorToInt((float)diffToEnd.TotalHours) > 0 ? _waitMin : _waitSec;
            }
        }

        // Update the contents.

        private TimeSpan UpdateContent() {

            // Set up to allow 3 hours of day change between the ending time.
            TimeSpan diffToEnd = TimeSpan.FromHours(3);

            // Cleared on each pass so that a pack whose window has closed stops being shown.
            discountedPack = null;

            for (int i = 0; i < list.Count; i++) {
                ValuePackData data = list[i];
                UpdateSettings(data);
                // Settings are saved after every recompute, before the shop item reads them.
                data.Save();
                UpdateShopItem(data);
                if (data.settings.isDiscount) {
                    // If more than one window is open, later packs in the list override earlier
                    // ones.
                    discountedPack = data;
                    diffToEnd = data.settings.end - Hourglass.ProjectedNow;
                }
            }
            if (discountedPack != null) {
                button.UpdateContent(discountedPack);
                // The view opens on its own only the first time an open discount is found while
                // the new buyer pack flag is on.
                if (autoShowDiscountedWindow && discountedPack.settings.useDiscount && Collection.GameData.World.UseNewBuyerPack) {
                    autoShowDiscountedWindow = false;
                    View(discountedPack);
                }
            } else {
                button.UpdateContent(null);
            }
            return diffToEnd;
        }

        // Update the packs settings.

        public void UpdateSettings(ValuePackData valuePack) {
            // A pack is discounted only when it is not bought and now lies between start and end,
            // both ends included. Example: a 10:00 to 11:00 window is discounted at 10:00 and at
            // 11:00, but not at 11:00:01.
            TimeSpan timeout = TimeSpan.Zero;
            valuePack.settings.isDiscount = true;
            timeout = valuePack.settings.end - Hourglass.ProjectedNow;
            TimeSpan passed = Hourglass.ProjectedNow - valuePack.settings.start;
            valuePack.settings.isDiscount &= !valuePack.settings.isBought;
            valuePack.settings.isDiscount &= timeout >= TimeSpan.Zero;
            valuePack.settings.isDiscount &= passed >= TimeSpan.Zero;
            valuePack.settings.useDiscount = valuePack.settings.isDiscount;
            // Discovered needs now to be strictly after start, so at exactly the start time a pack
            // is discounted but not yet discovered.
            valuePack.settings.isDiscovered = passed > TimeSpan.Zero;
        }

        // Listen to purchase.

        public void OnPurchase(bool SUCCESS, ValuePackData valuePack) {
            // On success the pack is marked bought, the remaining unbought packs are rescheduled
            // from now, and the button and shop update at once instead of waiting for the next
            // timer pass.
            if (!SUCCESS) { return; }
            valuePack.OnPurchase();
            ResetTimers(true);
            UpdateContent();
        }

        // Listen To Purchase from Store
        public void OnPurchase(bool SUCCESS, BillingProduct PRODUCT) {
            // This overload marks each pack whose Sku equals the product's sku as purchased. It
            // does not reschedule timers or refresh the display.
            if (!SUCCESS || PRODUCT == null) { return; }
            foreach (ValuePackData x in list) {
                if (x.Sku == PRODUCT.sku) {
                    x.OnPurchase();
                }
            }
        }
    }
}
