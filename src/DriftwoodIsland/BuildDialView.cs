/*
 * Runs the bottom build dial. It reads Build models from BuildManager and, where the world enables
 * pearls or healing, tops up the generated pearl and potion builds. It spawns a pooled view for
 * each model and files the views under three tab views. Each tab is sorted by a fixed category
 * order, with pooled separators between category runs. Init must run before any view is added,
 * because it fills the category-to-tab map that Add(BuildView) reads. Add and Remove keep the
 * view-to-tab and tab-to-views maps in step; ProcessViews and Focus read them. The open and close
 * coroutine overrides move the handle and dial with DOTween and switch the active camera and
 * canvas sorting orders before chaining to the base class.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class BuildDialView : VerticalDialView<Build, BuildView>
    {
        [SerializeField]
        protected Canvas resourcesCanvas;

        [SerializeField]
        protected BuildHandleView handleView;

        [SerializeField]
        protected ResourceListView resources;

        [SerializeField]
        protected RectTransform listTransform;

        [SerializeField]
        protected RectTransform selector;

        [SerializeField]
        protected RectMask2D mask;

        public BasicTagManager<BuildView> tagManager;

        /// <summary>
        /// One separator per category except the last category of each tab, keyed by the category
        /// it follows. ProcessViews shows one only where the next category's views begin.
        /// </summary>
        private Dictionary<BuildCategory, RectTransform> separators = new Dictionary<BuildCategory, RectTransform>();

        private const int extraHeight = 0;

        private const int hiddenOffset = -10;

        private const int bottomOffset = 27;

        private const int topOffset = 0;

        /// <summary>
        /// Scans models in list order and returns the first whose Generated text equals the name of
        /// HealType.Potion, or null when there is none.
        /// </summary>
        public Build OnePotion
        {
            get
            {
                List<Build> list = models.FindAll((Build build) => build != null && build.Generated == BuffHelper.HealType.Potion.ToString());
                if (list != null && list.Count > 0)
                {
                    return list[0];
                }
                return null;
            }
        }

        [SerializeField]
        protected BuildCategoryView buildingsCategory;

        [SerializeField]
        protected BuildCategoryView itemsCategory;

        [SerializeField]
        protected BuildCategoryView huntCategory;

        [SerializeField]
        protected ToggleGroup toggleGroup;

        [SerializeField]
        protected Camera buildCamera;

        [SerializeField]
        protected Camera guiCamera;

        public bool useCameraSwitching;

        /// <summary>
        /// Maps each tab view to its categories in display order. A category's index in that list
        /// is the primary sort rank used in ProcessViews.
        /// </summary>
        private Dictionary<BuildCategoryView, List<BuildCategory>> order = new Dictionary<BuildCategoryView, List<BuildCategory>>();

        /// <summary>
        /// Filled once in Init; lets Add(BuildView) find the tab for a model's category.
        /// </summary>
        private Dictionary<BuildCategory, BuildCategoryView> categoryToCategoryView = new Dictionary<BuildCategory, BuildCategoryView>();

        /// <summary>
        /// This map and the next hold the same membership seen from both sides. Add(BuildView) and
        /// Remove(BuildView) update them together so Focus and ProcessViews agree.
        /// </summary>
        private Dictionary<BuildView, BuildCategoryView> viewToCategoryDictionary = new Dictionary<BuildView, BuildCategoryView>();

        private Dictionary<BuildCategoryView, List<BuildView>> categoryToViewListDictionary = new Dictionary<BuildCategoryView, List<BuildView>>();

        public override void Init()
        {
            base.Init();
            // With sizeDelta zeroed, rect.height comes from the anchors alone. The list is then
            // pushed down by that height so it starts below its resting place.
            listTransform.sizeDelta = new Vector2(0f, 0f);
            listTransform.anchoredPosition = new Vector2(0f, 0f - listTransform.rect.height);
            handleStartDistance = 27f;
            handleEndDistance = -110f;
            handleHiddenDistance = -110f;
            dialStartDistance = -10f;
            // Opening slides the dial up by exactly the list's height, so the list ends fully on
            // screen.
            dialEndDistance = listTransform.rect.height;
            dialHiddenDistance = -10f;
            durationDialShow = 0.75f;
            durationDialHide = 0.75f;
            // These three lists decide which tab each category lives in and the order of its
            // groups from top to bottom.
            List<BuildCategory> buildingCategories = new List<BuildCategory>
        {
            BuildCategory.Potion,
            BuildCategory.Building,
            BuildCategory.Pearl,
            BuildCategory.Worker
        };
            List<BuildCategory> itemCategories = new List<BuildCategory>
        {
            BuildCategory.Money,
            BuildCategory.Water,
            BuildCategory.Heal,
            BuildCategory.Luck,
            BuildCategory.Teleport,
            BuildCategory.Rain
        };
            List<BuildCategory> huntCategories = new List<BuildCategory>
        {
            BuildCategory.Trap,
            BuildCategory.Bait,
            BuildCategory.Collection
        };
            // Dictionary.Add throws on a key that is already present, so Init can run only once
            // per instance.
            order.Add(buildingsCategory, buildingCategories);
            order.Add(itemsCategory, itemCategories);
            order.Add(huntCategory, huntCategories);
            // Each category is mapped to its tab. A separator is spawned inactive under that tab's
            // content for every category but the tab's last; for example, the six item categories
            // get five separators, and Rain gets none.
            foreach (KeyValuePair<BuildCategoryView, List<BuildCategory>> tab in order)
            {
                int count = tab.Value.Count;
                for (int i = 0; i < count; i++)
                {
                    BuildCategory key = tab.Value[i];
                    categoryToCategoryView.Add(key, tab.Key);
                    if (i < count - 1)
                    {
                        BuildCategory key2 = tab.Value[i];
                        RectTransform component = PoolManager.Pools["views"].Spawn("Separator", tab.Key.Content.transform).GetComponent<RectTransform>();
                        component.gameObject.SetActive(false);
                        separators.Add(key2, component);
                    }
                }
            }
            // Kept inactive until OpenDialStart turns it on.
            listTransform.gameObject.SetActive(false);
        }

        public override void Refresh()
        {
            base.Refresh();
            // Also refreshes the shared parts view whenever the dial refreshes.
            Game.PartsView.Refresh();
        }

        protected override void ProcessViews()
        {
            base.ProcessViews();
            // Every separator is hidden first; the loop below re-enables only those that fall
            // between two non-empty category runs.
            foreach (KeyValuePair<BuildCategory, RectTransform> separator in separators)
            {
                separator.Value.gameObject.SetActive(false);
            }
            foreach (KeyValuePair<BuildCategoryView, List<BuildView>> item in categoryToViewListDictionary)
            {
                BuildCategoryView key = item.Key;
                List<BuildView> value = item.Value;
                // A tab with no views keeps its current children untouched.
                if (value.Count == 0)
                {
                    continue;
                }
                List<BuildCategory> categoryOrder = null;
                order.TryGetValue(key, out categoryOrder);
                // Sort key is the category index times 10000 plus a tie-breaker. When both models
                // are generated the tie-breaker is Tier.Order; otherwise it is the model's index
                // in models. For example, a Building at models index 5 in the first tab scores
                // 1*10000+5 = 10005 and sorts after every Potion.
                value.Sort((BuildView A, BuildView B) => {
                    int num = categoryOrder.IndexOf(A.Model.Tier.Category);
                    num *= 10000;
                    int num2 = categoryOrder.IndexOf(B.Model.Tier.Category);
                    num2 *= 10000;
                    if (!string.IsNullOrEmpty(A.Model.Generated) && !string.IsNullOrEmpty(B.Model.Generated))
                    {
                        num += A.Model.Tier.Order;
                        num2 += B.Model.Tier.Order;
                    }
                    else
                    {
                        num += models.IndexOf(A.Model);
                        num2 += models.IndexOf(B.Model);
                    }
                    if (num < num2)
                    {
                        return -1;
                    }
                    if (num2 < num)
                    {
                        return 1;
                    }
                    return 0;
                });
                // Walks the sorted list, leaving index 0 in place and appending each later view to
                // the end of the tab content. When the category changes, the previous category's
                // separator is appended first. For example, [Potion, Potion, Building] yields
                // Potion, Potion, separator, Building.
                BuildView buildView = value[0];
                RectTransform value2 = null;
                BuildCategory buildCategory;
                BuildCategory category = buildView.Model.Tier.Category;
                for (int i = 1; i < value.Count; i++)
                {
                    buildView = value[i];
                    buildCategory = category;
                    category = buildView.Model.Tier.Category;
                    if (buildCategory != category && separators.TryGetValue(buildCategory, out value2))
                    {
                        value2.SetAsLastSibling();
                        value2.gameObject.SetActive(true);
                    }
                    buildView.transform.SetAsLastSibling();
                }
            }
        }

        public override void ClearTags()
        {
            // Only clears the IsNew flags. The tags themselves stay until the next UpdateTags call
            // removes them.
            for (int i = 0; i < viewList.Count; i++)
            {
                viewList[i].Model.IsNew = false;
            }
        }

        public override void UpdateTags()
        {
            base.UpdateTags();
            // The handle gets a single tag, keyed by null, while any model is new and the dial is
            // closed. Once the dial opens, the tags move onto the individual new views instead.
            bool flag = false;
            for (int i = 0; i < viewList.Count; i++)
            {
                if (viewList[i].Model.IsNew)
                {
                    flag = true;
                    break;
                }
            }
            if (flag && !isDialOpen)
            {
                Tag tag = handleTagManager.AddTag(TagType.Normal, null, handleTransform);
                tag.Orientation = Type;
                tag.SetPadding(5f, 15f);
            }
            else
            {
                handleTagManager.RemoveTag(null);
            }
            for (int i = 0; i < viewList.Count; i++)
            {
                Tag tag = null;
                // Per-view tags exist only while the dial is open. A view that is no longer new,
                // or any view while the dial is closed, has its tag removed.
                if (viewList[i].Model.IsNew && isDialOpen)
                {
                    tag = groupTagManager.AddTag(TagType.Normal, viewList[i], viewList[i].TagContainer);
                    tag.Sticky = true;
                    tag.Orientation = Type;
                    tag.SetOffset(new Vector2(0f, 0f));
                    tag.SetPadding(12f, 17f);
                }
                else
                {
                    groupTagManager.RemoveTag(viewList[i]);
                }
            }
        }

        public override void Reload()
        {
            // When BuildManager has no models, base.Reload is skipped and the current views are
            // left as they are.
            models = BuildManager.instance.Models;
            if (models == null)
            {
                return;
            }
            base.Reload();
        }

        protected override void ProcessModels()
        {
            // Generate reads the models list set by the previous Reload. While models is still
            // null it does nothing, and the Reload that follows picks up the manager's list.
            Generate();
            Reload();
        }

        private void Generate()
        {
            // Nothing is generated unless the world enables pearls or healing.
            if (!DriftwoodIsland.Data.Collection.GameData.World.UsePearls && !DriftwoodIsland.Data.Collection.GameData.World.UseHeal)
            {
                return;
            }
            if (models == null)
            {
                return;
            }
            List<Build> pearlBuilds = new List<Build>();
            List<Build> potionBuilds = new List<Build>();
            // Generated builds split into those marked "pearl" and everything else with a non-null
            // Generated value. The second group is searched for potions below.
            foreach (Build model in models)
            {
                if (model.Generated != null)
                {
                    if (model.Generated == "pearl")
                    {
                        pearlBuilds.Add(model);
                    }
                    else
                    {
                        potionBuilds.Add(model);
                    }
                }
            }
            // Keeps three pearl builds available. With one existing, two more are generated at the
            // next two PearlLevel values, for example 8 and 9 after level 7. Generation stops once
            // PearlLevel reaches 100.
            int num = 3;
            if (DriftwoodIsland.Data.Collection.GameData.World.UsePearls && num > pearlBuilds.Count)
            {
                int num2 = num - pearlBuilds.Count;
                while (num2-- > 0 && DriftwoodIsland.Data.Collection.GameData.World.PearlLevel < 100)
                {
                    DriftwoodIsland.Data.Collection.GameData.World.PearlLevel++;
                    BuffHelper.GeneratePearlBuilding(DriftwoodIsland.Data.Collection.GameData.World.PearlLevel);
                }
            }
            // One potion build per heal type, matched by the enum name stored in Generated. Only
            // missing types are generated.
            List<BuffHelper.HealType> healTypes = new List<BuffHelper.HealType>
        {
            BuffHelper.HealType.Potion,
            BuffHelper.HealType.PotionThree,
            BuffHelper.HealType.PotionFive
        };
            if (DriftwoodIsland.Data.Collection.GameData.World.UseHeal)
            {
                foreach (BuffHelper.HealType type in healTypes)
                {
                    Build build = potionBuilds.Find((Build obj) => obj.Generated == type.ToString());
                    if (build == null)
                    {
                        BuffHelper.GeneratePotionBuilding(type);
                    }
                }
            }
        }

        protected override void Awake()
        {
            // These fields are assigned before base.Awake so they are already set when it runs.
            bgo = handleView;
            dialView = this;
            rectTransform = GetComponent<RectTransform>();
            tagManager = new BasicTagManager<BuildView>();
            base.Awake();
        }

        protected override bool VisibiltyChecker(Build model)
        {
            // An unsealed model that can be created is always shown; otherwise the base rule
            // decides.
            if (!model.IsSealed() && CreationChecker(model))
            {
                return true;
            }
            return base.VisibiltyChecker(model);
        }

        protected override bool CreationChecker(Build model)
        {
            // A build whose Amount is full can never be created, whatever the base rule says.
            if (model.Amount.IsFull())
            {
                return false;
            }
            return base.CreationChecker(model);
        }

        public override void Add(Build model)
        {
            // A model that already has a view is ignored, so repeated Adds create no duplicate
            // views.
            if (!modelToViewDictionary.ContainsKey(model))
            {
                BuildView buildView = null;
                // Collection builds use the CollectionView prefab; every other category uses the
                // plain BuildView prefab.
                switch (model.Tier.Category)
                {
                    case BuildCategory.Collection:
                        buildView = PoolManager.Pools["views"].Spawn("CollectionView", containerTransform).GetComponent<CollectionView>();
                        break;
                    default:
                        buildView = PoolManager.Pools["views"].Spawn("BuildView", containerTransform).GetComponent<BuildView>();
                        break;
                }
                buildView.gameObject.SetActive(VisibiltyChecker(model));
                // Init runs before the model is assigned. The pooled instance's scale is then
                // reset to one after being parented under the container.
                buildView.Init();
                buildView.Model = model;
                buildView.transform.localScale = Vector2.one;
                modelToViewDictionary.Add(model, buildView);
            }
        }

        public override void Add(BuildView view)
        {
            // Duplicate views are ignored. A view whose category is in no tab still joins
            // viewList, but it keeps its parent and active state.
            if (viewList.Contains(view))
            {
                return;
            }
            viewList.Add(view);
            BuildCategoryView value = null;
            if (categoryToCategoryView.TryGetValue(view.Model.Tier.Category, out value))
            {
                // Moves the view into its tab's scroll content, keeping its local transform
                // values.
                view.transform.SetParent(value.Content, false);
                view.gameObject.SetActive(true);
                if (!viewToCategoryDictionary.ContainsKey(view))
                {
                    viewToCategoryDictionary.Add(view, value);
                }
                List<BuildView> value2 = null;
                if (!categoryToViewListDictionary.TryGetValue(value, out value2))
                {
                    value2 = new List<BuildView>();
                    categoryToViewListDictionary.Add(value, value2);
                }
                if (!value2.Contains(view))
                {
                    value2.Add(view);
                }
            }
        }

        public override void Remove(BuildView view)
        {
            if (viewList.Contains(view))
            {
                // The view is deactivated, not despawned. A tab list left empty is dropped from
                // the map so ProcessViews skips it.
                view.gameObject.SetActive(false);
                viewList.Remove(view);
                BuildCategoryView value = null;
                if (viewToCategoryDictionary.TryGetValue(view, out value))
                {
                    List<BuildView> value2 = null;
                    if (categoryToViewListDictionary.TryGetValue(value, out value2))
                    {
                        value2.Remove(view);
                        if (value2.Count == 0)
                        {
                            categoryToViewListDictionary.Remove(value);
                        }
                    }
                    viewToCategoryDictionary.Remove(view);
                }
            }
        }

        protected override void AutoSelect()
        {
            // The saved selection is discarded, and null is saved back, when there are no views or
            // its Amount is full.
            Build build = LoadCurrent();
            if (build != null && (viewList.Count <= 0 || build.Amount.IsFull()))
            {
                build = null;
                SaveCurrent(build);
            }
            // With no saved build, the first view sharing the current model's category and
            // Generated value is preferred, falling back to the first view. A saved build equal to
            // the current model changes nothing; a different one is selected.
            if (build == null && viewList.Count > 0)
            {
                List<BuildView> list = null;
                if (currentModel != null)
                {
                    list = viewList.FindAll((BuildView x) => x.Model.Tier.Category == currentModel.Tier.Category && x.Model.Generated == currentModel.Generated);
                }
                if (list != null && list.Count > 0)
                {
                    Select(list[0].Model);
                }
                else
                {
                    Select(viewList[0].Model);
                }
            }
            else if (build != null && build == currentModel)
            {
            }
            else if (build != null && build != currentModel && viewList.Count > 0)
            {
                Select(build);
            }
        }

        protected override IEnumerator OpenHandleAnimation()
        {
            // The handle springs up to its start height with an overshoot. The coroutine waits out
            // the tween before chaining to the base.
            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0f, handleStartDistance), durationHandleShow).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(durationHandleShow);
            yield return StartCoroutine(base.OpenHandleAnimation());
        }

        protected override IEnumerator CloseEmptyAnimation()
        {
            // The empty handle slides down to the hidden height, then is deactivated after the
            // wait if it is still active.
            if (HandleView.EmptyHandle != null)
            {
                HandleView.EmptyHandle.rectTransform.DOKill();
                HandleView.EmptyHandle.rectTransform.DOAnchorPos(new Vector2(0f, handleHiddenDistance), durationHandleHide).SetEase(Ease.OutQuart);
            }
            yield return new WaitForSeconds(durationHandleShow);
            if (HandleView.EmptyHandle != null && HandleView.EmptyHandle.gameObject.activeSelf)
            {
                HandleView.EmptyHandle.gameObject.SetActive(false);
            }
            yield return StartCoroutine(base.CloseEmptyAnimation());
        }

        protected override IEnumerator CloseHandleAnimation()
        {
            // The handle slides down to handleHiddenDistance (-110) and the wait matches the tween
            // before the base runs.
            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0f, handleHiddenDistance), durationHandleHide).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(durationHandleHide);
            yield return StartCoroutine(base.CloseHandleAnimation());
        }

        protected override IEnumerator OpenEmptyAnimation()
        {
            if (HandleView.EmptyHandle != null)
            {
                // The empty handle is reactivated first so its tween is visible, then springs up
                // to the start height.
                if (!HandleView.EmptyHandle.gameObject.activeSelf)
                {
                    HandleView.EmptyHandle.gameObject.SetActive(true);
                }
                HandleView.EmptyHandle.rectTransform.DOKill();
                HandleView.EmptyHandle.rectTransform.DOAnchorPos(new Vector2(0f, handleStartDistance), durationHandleShow).SetEase(Ease.OutBack);
            }
            yield return StartCoroutine(base.OpenEmptyAnimation());
        }

        protected override IEnumerator CloseDialStart()
        {
            // Rendering returns to the GUI camera before the close animation plays. CurrentCamera
            // is cleared for the whole close sequence.
            buildCamera.enabled = false;
            guiCamera.enabled = true;
            handleCanvas.worldCamera = guiCamera;
            Game.Instance.CurrentCamera = null;
            yield return StartCoroutine(base.CloseDialStart());
        }

        protected override IEnumerator CloseDialAnimation()
        {
            handleTransform.DOKill();
            // The handle and dial move back together to 27 and -10 over durationDialHide.
            handleTransform.DOAnchorPos(new Vector2(0f, handleStartDistance), durationDialHide).SetEase(Ease.InOutBack);
            rectTransform.DOKill();
            rectTransform.DOAnchorPos(new Vector2(0f, dialStartDistance), durationDialHide).SetEase(Ease.InOutBack);
            yield return new WaitForSeconds(durationDialHide);
            yield return StartCoroutine(base.CloseDialAnimation());
        }

        protected override IEnumerator CloseDialEnd()
        {
            // The dial canvas is disabled, and the sorting orders go back to 2 for resources and 1
            // for the dial, with resources still above the dial.
            canvas.enabled = false;
            resourcesCanvas.sortingOrder = 2;
            canvas.sortingOrder = 1;
            listTransform.gameObject.SetActive(false);
            guiCamera.enabled = true;
            Game.Instance.CurrentCamera = null;
            yield return StartCoroutine(base.CloseDialEnd());
        }

        protected override IEnumerator OpenDialStart()
        {
            // While the dial is open, its canvas and the resources canvas are lifted to 104 and
            // 105, keeping resources above the dial. The handle canvas renders through the build
            // camera.
            canvas.enabled = true;
            resourcesCanvas.sortingOrder = 105;
            canvas.sortingOrder = 104;
            buildCamera.enabled = true;
            handleCanvas.worldCamera = buildCamera;
            Game.Instance.CurrentCamera = null;
            // The list is activated before the slide so it is visible while moving.
            listTransform.gameObject.SetActive(true);
            yield return StartCoroutine(base.OpenDialStart());
        }

        protected override IEnumerator OpenDialAnimation()
        {
            rectTransform.DOKill();
            // The dial rises by the list height while the handle drops to -110, both over
            // durationDialShow.
            rectTransform.DOAnchorPos(new Vector2(0f, dialEndDistance), durationDialShow).SetEase(Ease.InOutBack);
            handleTransform.DOKill();
            handleTransform.DOAnchorPos(new Vector2(0f, handleEndDistance), durationDialShow).SetEase(Ease.InOutBack);
            yield return new WaitForSeconds(durationDialShow);
            yield return StartCoroutine(base.OpenDialAnimation());
        }

        protected override IEnumerator OpenDialEnd()
        {
            // The build camera becomes the game's current camera only after the open animation
            // finishes.
            Game.Instance.CurrentCamera = buildCamera;
            yield return StartCoroutine(base.OpenDialEnd());
        }

        protected override void OnHandleDown(PointerEventData data)
        {
            // The handle ignores presses while the explore, forage or labor view is open, or while
            // the tutorial disallows "build".
            if (Game.ExploreView.IsOpen || Game.ForageView.IsOpen || Game.LaborView.IsOpen)
            {
                return;
            }
            if (!Game.Instance.TutorialCanOpen("build"))
            {
                return;
            }
            base.OnHandleDown(data);
            Refresh();
        }

        /// <summary>
        /// Waits preDelay, then plays a burn effect on the handle that drifts 50 units down over
        /// the burn duration. The total wait is preDelay plus postDelay. With useDurationInDelay,
        /// the burn time is added to postDelay: pre 0.5, post 1 and burn 2 give 3.5 seconds.
        /// </summary>
        public IEnumerator BurnDelay(float preDelay, float postDelay, float burnDuration, bool useDurationInDelay = false)
        {
            yield return new WaitForSeconds(preDelay);
            if (useDurationInDelay)
            {
                postDelay += burnDuration;
            }
            BurnItemView burnItemView = EffectsView.Burn(handleCanvas, handleTransform);
            StartCoroutine(burnItemView.BurnDelay(burnDuration));
            burnItemView.transform.DOBlendableMoveBy(new Vector2(0f, -50f), burnDuration - 0.01f).SetEase(Ease.InQuad);
            yield return new WaitForSeconds(postDelay);
        }

        public override IEnumerator CloseHandleForBurn(float preDelay, float postDelay)
        {
            // Snaps the handle to the hidden height without a tween. The open and close flags for
            // the handle and the empty handle are reset to a settled closed state, so no pending
            // transition resumes.
            handleTransform.anchoredPosition = new Vector2(0f, handleHiddenDistance);
            isHandleClosed = true;
            isHandleOpen = false;
            tryToOpenHandle = false;
            tryToCloseHandle = false;
            isEmptyClosed = true;
            isEmptyOpen = false;
            tryToOpenEmpty = false;
            tryToCloseEmpty = false;
            yield return new WaitForSeconds(preDelay + postDelay);
        }

        public override void Select(BuildView view)
        {
            base.Select(view);
        }

        public override void Select()
        {
            base.Select();
        }

        public override void Focus(Build model)
        {
            // A null model returns before base.Focus. A model without a view, or a view without a
            // tab, returns after base.Focus without switching tabs or scrolling.
            if (model == null)
            {
                return;
            }
            base.Focus(model);
            BuildView value = null;
            modelToViewDictionary.TryGetValue(model, out value);
            if (value == null)
            {
                return;
            }
            BuildCategoryView value2 = null;
            viewToCategoryDictionary.TryGetValue(value, out value2);
            if (value2 == null)
            {
                return;
            }
            // Tabs are switched only while the list is showing.
            if (!value2.Tab.Toggle.isOn && listTransform.gameObject.activeSelf)
            {
                value2.Tab.Toggle.isOn = true;
            }
            float num = 0f;
            // Scrolls only when the content is taller than the viewport. The target centres the
            // view: with viewport 400, view y -600 and height 100, the target is -200 + 600 + 50 =
            // 450. It is clamped to 0..content height and applied only if it moves the content
            // more than half the viewport.
            if (value2.scrollRect.content.rect.height > value2.scrollRect.viewport.rect.height)
            {
                float num2 = value2.scrollRect.viewport.rect.height * 0.5f;
                num -= num2;
                num -= (value.transform as RectTransform).anchoredPosition.y;
                num += (value.transform as RectTransform).rect.height * 0.5f;
                num = Mathf.Clamp(num, 0f, value2.scrollRect.content.rect.height);
                Vector2 vector = new Vector2(value2.scrollRect.content.anchoredPosition.x, num);
                if (Vector2.Distance(value2.scrollRect.content.anchoredPosition, vector) > num2)
                {
                    value2.scrollRect.content.anchoredPosition = vector;
                }
            }
        }

        public override void Focus(BuildView view)
        {
            base.Focus(view);
            // After the base handles the view, the model overload is re-run on currentModel to
            // switch tabs and scroll.
            Focus(currentModel);
        }

        protected override void Tick()
        {
            base.Tick();
        }
    }
}
