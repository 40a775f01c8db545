/*
 * Runs the shop screen. It lists ShopManager's items, spawns a pooled view of the matching prefab
 * for each Gem, Resource, Person or Essence item, and parents it into that type's category
 * container. CreationChecker decides which person and essence items appear. ProcessViews hides
 * entries named in GlobalSettings.shopItemsHide and, during the tutorial, the person and essence
 * entries. Opening registers the screen with navigation, refreshes it and grows it in from a
 * negative height; a navigation back event or Close shrinks it away and then deactivates it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DriftwoodIsland;
using PathologicalGames;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class ShopView : BasicGroupView<ShopItem, ShopItemView<ShopItem>>
    {
        [SerializeField]
        protected ToggleGroup toggleGroup;

        [SerializeField]
        protected GemShopCategoryView gemCategory;

        [SerializeField]
        protected ResourceShopCategoryView resourceCategory;

        [SerializeField]
        public PersonShopCategoryView personCategory;

        [SerializeField]
        protected Canvas canvas;

        [SerializeField]
        protected bool enableBuying;
        public bool EnableBuying { get { return enableBuying; } set { enableBuying = value; } }

        [SerializeField]
        public RectTransform closeButton;

        [SerializeField]
        public CounterView counterView;

        protected override void Awake()
        {
            base.Awake();

            // Starts hidden and anchored at the origin; Open activates it and its tween drives the
            // size.
            gameObject.SetActive(false);

            (transform as RectTransform).anchoredPosition = Vector2.zero;
        }

        public override void Init()
        {
            // Registered once here; OnNavigation filters the events down to this screen.
            Game.Navigation.onBack.AddListener(OnNavigation);

            base.Init();
        }

        public override void Reload()
        {
            // The keys are copied first because removing entries changes the dictionary while it
            // is being walked.
            List<ShopItem> keys = modelToViewDictionary.Keys.ToList();

            // Only removals happen here: any key no longer in ShopManager's list loses its view
            // and then its model entry.
            models = ShopManager.instance.ShopItems;
            // Remove old
            foreach (var item in keys)
            {
                if (models.Contains(item))
                    continue;

                ShopItemView<ShopItem> view = null;
                if(modelToViewDictionary.TryGetValue(item, out view))
                {
                    Remove(view);
                }

                Remove(item);
            }
        }
        
        protected override void Cleanup()
        {
            base.Cleanup();
        }

        protected void OnNavigation(GameObject view)
        {
            // Navigation reports back events for any view; only an event naming this screen closes
            // it.
            if (view == gameObject)
                Close();
        }

        private void OnBackButton()
        {
            Game.Navigation.Back(gameObject);
        }

        protected override void ProcessViews()
        {
            base.ProcessViews();

            bool isTutorialActive = Game.Instance.IsTutorialActive;

            // Every entry is first shown or hidden by the hide list alone. Person and essence
            // entries are then evaluated again with the tutorial flag added.
            foreach (var pair in modelToViewDictionary) {
                 
                pair.Value.gameObject.SetActive
                (
                    !GlobalSettings.shopItemsHide.Contains(pair.Value.Model.Id)
                );
                
                PersonShopItemView personView = pair.Value as PersonShopItemView;
                if (personView != null) {
                    // Person and essence views are also hidden during the tutorial.
                    personView.gameObject.SetActive
                    (
                        !isTutorialActive && !GlobalSettings.shopItemsHide.Contains(pair.Value.Model.Id)
                    );
                }

                EssenceShopItemView essenceView = pair.Value as EssenceShopItemView;
                if(essenceView != null) {
                    essenceView.gameObject.SetActive(!isTutorialActive && !GlobalSettings.shopItemsHide.Contains(pair.Value.Model.Id));
                    // Reports 1 to the counter for this screen when the essence can be bought, and
                    // 0 otherwise.
                    counterView.UpdateCount(gameObject, essenceView.CanBuy ? 1 : 0);
                }
            }
        }

        public override void Add(ShopItem model)
        {
            // A model that already has a view is ignored, so repeated calls never spawn
            // duplicates.
            if (!modelToViewDictionary.ContainsKey(model))
            {
                ShopItemView<ShopItem> view = null;

                switch (model.Type)
                {
                    case DriftwoodIsland.Data.ShopItemType.Gem:
                        view = PoolManager.Pools["views"].Spawn("GemShopItem", containerTransform).GetComponent<GemShopItemView>();
                        view.EnableBuying = true;
                        break;

                    case DriftwoodIsland.Data.ShopItemType.Resource:
                        view = PoolManager.Pools["views"].Spawn("ResourceShopItem", containerTransform).GetComponent<ResourceShopItemView>();
                        view.EnableBuying = true;
                        break;

                    case DriftwoodIsland.Data.ShopItemType.Person:
                        view = PoolManager.Pools["views"].Spawn("PersonShopItem", containerTransform).GetComponent<PersonShopItemView>();
                        view.EnableBuying = true;
                        break;

                    case DriftwoodIsland.Data.ShopItemType.Essence:
                        view = PoolManager.Pools["views"].Spawn("EssenceShopItem", containerTransform).GetComponent<EssenceShopItemView>();
                        view.EnableBuying = true;
                        break;

                    // A type without a prefab gets no view and no dictionary entry.
                    default:
                        return;
                }

                view.gameObject.SetActive(true);
                view.Init();

                // Model is set before CostGain because the CostGain setter refreshes the view, and
                // the refresh reads the model.
                view.Model = model;
                view.CostGain = ShopManager.instance.Get(model);
                view.name = view.Model.Id + "_" + view.CostGain.sku;

                modelToViewDictionary.Add(model, view);
            }
        }

        protected override bool VisibiltyChecker(ShopItem model)
        {
            return CreationChecker(model);
        }

        protected override bool CreationChecker(ShopItem model)
        {
            // Person and essence items are created only while the person their cost/gain grants is
            // sealed; an unsealed person keeps the item out.
            if (model.Type == ShopItemType.Person || model.Type == ShopItemType.Essence)
            {
                ShopCostGain shopCostGain = ShopManager.instance.Get(model);
                if (shopCostGain != null && !string.IsNullOrEmpty(shopCostGain.gainId))
                {
                    Person person = Collection.GetObject<Person>(shopCostGain.gainId);
                    if (!person.IsSealed())
                        return false;
                }
            }

            // Essence items also need the world's essence feature. When they depend on another
            // shop item, that item's person must not be sealed, so an essence appears only once
            // its dependency's person is unsealed while its own person is still sealed.
            if (model.Type == ShopItemType.Essence)
            {
                if (!Collection.GameData.World.UseEssence)
                    return false;

                if (!string.IsNullOrEmpty(model.Dependency))
                {
                    ShopItem shopItem = ShopManager.instance.Get(model.Dependency);
                    ShopCostGain shopCostGain = ShopManager.instance.Get(shopItem);

                    if (shopCostGain != null && !string.IsNullOrEmpty(shopCostGain.gainId))
                    {
                        Person person = Collection.GetObject<Person>(shopCostGain.gainId);

                        if (person.IsSealed())
                            return false;
                    }
                }
            }

            return true;
        }

        public override void Add(ShopItemView<ShopItem> view)
        {
            switch (view.Model.Type)
            {
                case DriftwoodIsland.Data.ShopItemType.Gem:
                    // Passing false keeps the view's local layout values instead of preserving its
                    // world position.
                    view.transform.SetParent(gemCategory.Content, false);
                    break;

                case DriftwoodIsland.Data.ShopItemType.Resource:
                    view.transform.SetParent(resourceCategory.Content, false);
                    break;

                case DriftwoodIsland.Data.ShopItemType.Person:
                    view.transform.SetParent(personCategory.peopleContainer, false);
                    // A person or essence container is switched on once it has at least one child;
                    // Remove(model) switches it off again when it empties.
                    if (!personCategory.peopleContainer.gameObject.activeSelf && personCategory.peopleContainer.transform.childCount > 0)
                        personCategory.peopleContainer.gameObject.SetActive(true);
                    break;

                case DriftwoodIsland.Data.ShopItemType.Essence:
                    view.transform.SetParent(personCategory.essenceContainer, false);
                    if (!personCategory.essenceContainer.gameObject.activeSelf && personCategory.essenceContainer.transform.childCount > 0)
                        personCategory.essenceContainer.gameObject.SetActive(true);
                    break;
            }

            // The check keeps viewList free of duplicates when a view is added again.
            if (!viewList.Contains(view))
            {
                viewList.Add(view);
            }

            view.Refresh();
        }

        public override void Remove(ShopItem model)
        {
            ShopItemView<ShopItem> view = Get(model);

            Transform categoryTransform = null;
            // The parent category is read before base.Remove so that it can still be checked after
            // the view is gone.
            if (view != null)
            {
                categoryTransform = view.transform.parent;
            }

            base.Remove(model);

            // A category left with no children is hidden; for example, removing the last essence
            // view hides the essence container.
            if (categoryTransform != null && categoryTransform.gameObject.activeSelf && categoryTransform.childCount == 0)
            {
                categoryTransform.gameObject.SetActive(false);
            }
        }

        public override void Remove(ShopItemView<ShopItem> view)
        {
            // Clear drops the view's cost/gain data before the base removal runs.
            viewList.Remove(view);

            view.Clear();
            base.Remove(view);
        }

        public override void Close()
        {
            RectTransform rt = transform as RectTransform;

            // Killing running tweens stops a half-finished Open from competing with the close
            // animation.
            rt.DOKill();
            rt.sizeDelta = Vector2.zero;

            // Width is set to 0, and height goes from 0 to minus the canvas height over half a
            // second. The object is deactivated only when the tween completes.
            rt.DOSizeDelta(new Vector2(0, -(canvas.transform as RectTransform).rect.height), 0.5f).SetDelay(0).SetEase(Ease.InBack).OnComplete(() => 
            {
                gameObject.SetActive(false);
            });

            // The screen leaves the navigation stack at once, while the animation is still
            // playing.
            Game.Navigation.Remove(gameObject);

            base.Close();
        }

        public override void Open()
        {
            // If the tutorial blocks the shop, nothing opens and nothing is registered.
            if (!Game.Instance.TutorialCanOpen("people"))
                return;

            Game.Navigation.Add(gameObject);
            gameObject.SetActive(true);

            // Refresh runs before ProcessViews, so the visibility rules apply to the current item
            // set.
            Refresh();
            ProcessViews();

            RectTransform rt = transform as RectTransform;

            rt.DOKill();
            // Starts one full canvas height short, e.g. -1920 on a 1920-high canvas, and grows
            // back to 0 with an overshooting ease, keeping the width.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, -(canvas.transform as RectTransform).rect.height);

            rt.DOSizeDelta(new Vector2(rt.sizeDelta.x, 0), 0.5f).SetDelay(0).SetEase(Ease.OutBack);
        }

        public void Open(Toggle toggle)
        {
            if (!Game.Instance.TutorialCanOpen("people"))
                return;

            Open();
            // Setting the toggle fires its category's OnToggle, which shows that tab's page.
            toggle.isOn = true;
        }

        public void Open(ShopItemType type)
        {
            // Essence has no tab case here, so Open(Essence) does nothing.
            switch (type)
            {
                case ShopItemType.Gem:
                    Open(gemCategory.Tab.Toggle);
                    break;

                case ShopItemType.Person:
                    Open(personCategory.Tab.Toggle);
                    break;

                case ShopItemType.Resource:
                    Open(resourceCategory.Tab.Toggle);
                    break;
            }
        }

        public bool IsOpen(ShopItemType type)
        {
            switch (type)
            {
                case ShopItemType.Gem:
                    return gemCategory.Tab.Toggle.isOn;

                case ShopItemType.Person:
                    return personCategory.Tab.Toggle.isOn;

                case ShopItemType.Resource:
                    return resourceCategory.Tab.Toggle.isOn;
            }

            // Types without a tab, such as Essence, report closed.
            return false;
        }
    }
}
