/*
 * Drives one horizontal handle for an Explore model and picks one of four layouts. A hunt model's
 * layout follows HuntManager's state. A model whose stories hold an enemy shows the enemy's
 * portrait, energy and skill. A model with a garden shows only an icon. Any other model shows its
 * amount, time and cost. Init lazily builds the stat views under mainStats and subscribes SetState
 * to hunt state changes. Refresh rebuilds the chosen layout. Update runs each frame: it toggles
 * the rush button and pushes the projected countdown to the time view.
 */
using System;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace DriftwoodIsland
{
    public class ExploreHandleView : HorizontalHandleView<Explore>
    {

        public override RectTransform AnimationTarget { get { return animationTarget; } }

        [SerializeField]
        private LocationPartsView partsView;

        [SerializeField]
        private HuntScoreView huntScoreView;

        [SerializeField]
        private RectTransform nameView;
        [SerializeField]
        private TextMeshProUGUI nameText;
        public bool displayName=false;

      
        /// <summary>
        /// These views are created once in Init and reused by every later Refresh and SetState
        /// call.
        /// </summary>
        private AmountStatView amountView;
        protected TimeStatView timeStatView;
        protected ItemAmountStatView itemAmountView;

        private CostTitleStatView title;

        private RushStatView huntRushView;

        [SerializeField]
        private RectTransform animationTarget;

        [SerializeField]
        private Image storyImage;

        /// <summary>
        /// Both are set only while the model has at least one story, and are cleared to null
        /// otherwise.
        /// </summary>
        private Enemy enemy;
        private Garden garden;

        private int numOfStories = 0;

        [SerializeField]
        private TextMeshProUGUI handleTitle;

        /// <summary>
        /// The null checks make repeated Init calls reuse existing views instead of adding
        /// duplicates to mainStats. Every view is still re-initialised on each call.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (this.amountView == null)
            {
                this.amountView = mainStats.Add<AmountStatView>();
                this.amountView.Init();
                this.amountView.CanAnimate = true;
                this.amountView.ShowCurrent = true;
                this.amountView.ShowMax = true;
                this.amountView.ShowSign = false;
                this.amountView.useDoneWhenFull = true;
            }

            if (this.timeStatView == null)
            {
                timeStatView = mainStats.Add<TimeStatView>();
            }

            if (this.title == null)
            {
                this.title = mainStats.Add<CostTitleStatView>();
            }

            if (this.itemAmountView == null)
            {
                this.itemAmountView = mainStats.Add<ItemAmountStatView>();
                this.itemAmountView.Type = ChangeType.Cost;
                this.itemAmountView.ShowCurrent = true;
                this.itemAmountView.ShowMax = false;
                this.itemAmountView.ShowSign = true;
                this.itemAmountView.gameObject.SetActive(false);
            }

     
            // rushButton is the inherited rush control used for ordinary work. huntRushView is a
            // second RushStatView that is only made visible for hunt models.
            if (this.rushButton == null)
            {
                this.rushButton = mainStats.Add<RushStatView>();
                this.rushButton.Init();
            }

            if(this.huntRushView == null)
            {
                this.huntRushView = mainStats.Add<RushStatView>();
                huntRushView.Init();
            }

            this.amountView.Init();
            this.timeStatView.Init();
            this.itemAmountView.Init();
            this.rushButton.Init();
            huntRushView.Init();

            if(handleTitle!=null)
            {
                // The title starts parked at y=15 and inactive. ShowHandleTitle and
                // HideHandleTitle move it between 15 and −2.
                handleTitle.rectTransform.anchoredPosition = new Vector2(0, 15);
                handleTitle.gameObject.SetActive(false);
            }

            // Removing the listener before adding it keeps a single SetState subscription when
            // Init runs more than once.
            HuntManager.onStateChange.RemoveListener(this.SetState);
            HuntManager.onStateChange.AddListener(this.SetState);
        }

       public void ShowHandleTitle()
       {
            if (handleTitle == null) return;
            handleTitle.gameObject.SetActive(true);

            // Killing any running tween first stops show and hide from fighting. Killing without
            // completing also cancels the pending deactivation of an interrupted hide.
            handleTitle.rectTransform.DOKill();
            // Slides the title down to −2 over 0.3 s after a 0.7 s delay. The overshoot ease makes
            // it settle with a bounce.
            handleTitle.rectTransform.DOAnchorPosY(-2, .3f).SetEase(Ease.OutBack).SetDelay(0.7f);
            
        }

        public void HideHandleTitle()
        {
            if (handleTitle == null) return;

            handleTitle.rectTransform.DOKill();
            // The title is deactivated only after the slide back to 15 finishes, so it stays
            // visible while it animates out.
            handleTitle.rectTransform.DOAnchorPosY(15, .3f).SetEase(Ease.InBack).OnComplete(()=>handleTitle.gameObject.SetActive(false));
        }





        public bool DisplayName
        {
            set
            {
                displayName = value;
            }

            get
            {
                return this.displayName;
            }
        }

        //Need refreshing for garden model change
        public override void OnModelChange()
        {
            if (this.model != null)
            {
                // The enemy and garden are recomputed here, before the base handler runs, so they
                // match the new model. Refresh repeats the same lookup for non-hunt models.
                this.numOfStories = this.model.Stories != null ? this.model.Stories.Count : 0;
                if (this.numOfStories > 0)
                {
                    this.enemy = this.model.GetEnemy();
                    this.garden = this.model.GetGarden();
                }
                else
                {
                    this.enemy = null;
                    this.garden = null;
                }
            }
            base.OnModelChange();
        }

        public override void Refresh()
        {
            if (this.model == null)
            {
                return;
            }
            // A HuntExplore is laid out from the hunt state in SetState. Every other model takes
            // the story or cost layout below.
            HuntExplore h = model as HuntExplore;
            var desc = this.model.DescriptionInfo != null && this.model.DescriptionInfo.Title != null ? this.model.DescriptionInfo.Title.ToUpper() : string.Empty;
            this.nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", desc);

            this.amountView.useDoneWhenFull = true;
            this.amountView.FullSprite = Game.ExploreView.FullSprite;
            this.amountView.IconSprite = Game.ExploreView.IconSprite;
            this.timeStatView.FullSprite = Game.ExploreView.FullSprite;
            // Both views are moved to first place in turn, so the amount view ends up first and
            // the time view second.
            this.timeStatView.transform.SetAsFirstSibling();
            this.amountView.transform.SetAsFirstSibling();

            if(h==null)
            {
                huntRushView.gameObject.SetActive(false);
                huntScoreView.Tier = 0;

                bool hasEnemy = false;
                bool hasGarden = false;

                bool search = this.model.IsSearch() && this.model.HasAvailableParts();

                this.numOfStories = this.model.Stories != null ? this.model.Stories.Count : 0;
                if (this.numOfStories > 0)
                {
                    this.enemy = this.model.GetEnemy();
                    this.garden = this.model.GetGarden();
                }
                else
                {
                    this.enemy = null;
                    this.garden = null;

                }

                hasGarden = this.garden != null;

                hasEnemy = this.enemy != null;

                // An enemy takes priority over a garden. Both hide the amount, time and cost
                // views, clear parts and show the story image instead.
                if (hasEnemy)
                {
                    changableStats.Clear();

                    this.title.gameObject.SetActive(false);
                    this.itemAmountView.gameObject.SetActive(false);
                    this.timeStatView.gameObject.SetActive(false);
                    this.amountView.gameObject.SetActive(false);

                    partsView.Parts = null;

                    this.storyImage.gameObject.SetActive(true);
                    this.storyImage.sprite = Collection.GetIcon(enemy.person);

                    var view = (changableStats.Add<EnergyView>());
                    view.Energy = enemy.energy;
                    view.transform.SetAsLastSibling();

                    var skillView = (changableStats.Add<SkillView>());
                    // Skill is shown as a fraction of its maximum, so 30 of 120 gives 0.25. The
                    // cast to float avoids integer division.
                    skillView.RelativeSkill = (float)enemy.skill.Current / (float)enemy.skill.Max;
                    skillView.Skill = enemy.skill;
                    skillView.transform.SetAsLastSibling();
                    handleTitle.text = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get((int)Stat.Attack));

                }
                else if (hasGarden)
                {
                    changableStats.Clear();

                    this.title.gameObject.SetActive(false);
                    this.itemAmountView.gameObject.SetActive(false);
                    this.timeStatView.gameObject.SetActive(false);
                    this.amountView.gameObject.SetActive(false);

                    partsView.Parts = null;

                    this.storyImage.gameObject.SetActive(true);
                    this.storyImage.sprite = Collection.GetIcon("snowman_garden_icon");

                    handleTitle.text = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get(3983));



                }
                else
                {
                    changableStats.Clear();

                    this.storyImage.gameObject.SetActive(false);
                    this.timeStatView.gameObject.SetActive(true);
                    this.amountView.gameObject.SetActive(true);

                    // Search parts and the search amount are used only when the world uses parts
                    // and the search still has parts available. Otherwise the discover amount is
                    // shown.
                    if (search && Collection.GameData.World.UseParts)
                    {
                        partsView.Parts = model.Search.Parts;
                        amountView.Amount = model.Search.Amount; 
                    }
                    else
                    {
                        this.amountView.Amount = model.Discover.Amount;
                        partsView.Parts = null;

                    }


                    this.itemAmountView.Type = ChangeType.Cost;
                    // Only the first cost entry is displayed. With no cost, the view keeps
                    // whatever item amount it had before.
                    if (this.model.Cost != null && this.model.Cost.Count > 0)
                    {
                        this.itemAmountView.ItemAmount = this.model.Cost[0];
                    }

                    // Cost starts visible. It is hidden when the model is paid, or when it is a
                    // search while parts are off. An unpaid discover, or an unpaid search with
                    // parts on, keeps it visible. Any other case, such as an unpaid model that is
                    // neither search nor discover, keeps the default of true.
                    bool showCost = true;
                    if (!this.model.IsPayed() && (this.model.IsDiscover() || (this.model.IsSearch() && Collection.GameData.World.UseParts)))
                    {
                        showCost = true;
                    }
                    else if (this.model.IsPayed() || (this.model.IsSearch() && !Collection.GameData.World.UseParts))
                    {
                        showCost = false;
                    }


                    if (showCost)
                    {
                        // The title and cost views are switched together, and only when at least
                        // one is out of step, so both always share one visibility.
                        if(!this.itemAmountView.gameObject.activeSelf || !this.title.gameObject.activeSelf)
                        {
                            this.title.gameObject.SetActive(true);
                            this.itemAmountView.gameObject.SetActive(true);
                        } 
                    }
                    else
                    {
                        if (this.itemAmountView.gameObject.activeSelf || this.title.gameObject.activeSelf) {
                            this.title.gameObject.SetActive(false);
                            this.itemAmountView.gameObject.SetActive(false);
                        }
                    }

                    this.itemAmountView.transform.SetAsLastSibling();

                    handleTitle.text = string.Format("<i><b><sprite name=exT></b></i><space=3>{0}", Localization.Get((int)Stat.ExploreCost));
                }

                // The rush controls are moved to the end after the other stats so they sit last in
                // the row. The checks use Unity's object truthiness.
                if (rushButton) this.rushButton.transform.SetAsLastSibling();
                if (huntRushView) this.huntRushView.transform.SetAsLastSibling();

            }
            else
            {

                // Hunt models reuse the state handler with the current state, so a refresh and a
                // state change produce the same layout.
                SetState(HuntManager.GetState());

            }

          

            base.Refresh();
        }

        /// <summary>
        /// Called from Refresh and on every HuntManager state change. It does nothing unless the
        /// state has settings and data, the model is a HuntExplore and that model returns an enemy.
        /// </summary>
        private void SetState(HuntState state)
        {
            if (state.Settings == null || state.Data == null)
                return;

            if (this.model is HuntExplore)
            {

                enemy = this.model.GetEnemy();
                if (enemy == null)
                    return;

                huntRushView.gameObject.SetActive(true);
                huntRushView.Refresh();

                changableStats.Clear();

                this.title.gameObject.SetActive(false);
                this.itemAmountView.gameObject.SetActive(false);
                this.timeStatView.gameObject.SetActive(true);
                this.amountView.gameObject.SetActive(false);

                partsView.Parts = null;

                if (state.Data != null)
                    huntScoreView.Tier = state.Data.Tier;

                this.storyImage.gameObject.SetActive(true);

                var title = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get((int)Stat.Attack));
                this.handleTitle.text = title;

                switch (state.Type)
                {
                    // In the active state, the enemy's energy, skill, name and portrait are shown.
                    // The hunt rush button is hidden, and its callbacks do nothing, so no rush can
                    // be bought.
                    case HuntStateType.Active:
                        {
                            var view = (changableStats.Add<EnergyView>());
                            view.Energy = enemy.energy;

                            var skillView = (changableStats.Add<SkillView>());
                            skillView.RelativeSkill = (float)enemy.skill.Current / (float)enemy.skill.Max;
                            skillView.Skill = enemy.skill;

                            this.timeStatView.transform.SetAsLastSibling();

                            this.nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", enemy.person.DescriptionInfo.Title.ToUpper());
                            this.storyImage.sprite = Collection.GetIcon(enemy.person);

                            huntRushView.transform.SetAsLastSibling();

                            if (this.huntRushView.shown)
                                this.huntRushView.Hide();

                            this.huntRushView.Calculate = () =>
                            {
                                return null;
                            };

                            this.huntRushView.Rush = (mod) =>
                            {
                                return;
                            };

                        } break;
                    // In any other state, the target is masked as "???" behind a shield icon, and
                    // a rush offer is shown.
                    default:
                        {
                            this.nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", "???");
                            this.storyImage.sprite = Collection.GetIcon("hunt_map_shield_ui");

                            this.huntRushView.Calculate = () =>
                            {
                               
                                // The rush price is a negative gem amount of rushCost, taken from
                                // the state captured when this handler ran. A later state change
                                // replaces the closure.
                                ItemModifier mod = new ItemModifier()
                                {
                                    Item = Collection.GetObject<Resource>("resource_gem"),
                                    Current = -state.Settings.rushCost
                                };

                                return mod;
                            };

                            this.huntRushView.Rush = (mod) =>
                            {
                                // The gem cost is applied as a Cost change first, and only then is
                                // the hunt rushed with the same modifier.
                                mod.Item.Change(mod.Add(), Logic.ResourceChangeType.Cost, "Hunt", "Hunt Rush");
                               
                                HuntManager.RushFull(mod);
                            };

                            if (!this.huntRushView.shown)
                                this.huntRushView.Show();
                        } break;
                }

                // Time comes from the hunt state for every hunt state type. Update skips its own
                // countdown for hunt models, so it does not overwrite this.
                this.timeStatView.SetTime(state.TimeRemaining, state.TimeTotal);
            }
        }

        protected override void Update()
        {

            if (this.model == null || this.rushButton == null)
            {
                return;
            }

            // The ordinary rush button is shown only while a model without stories is busy
            // working, and is hidden in every other case. Show and Hide are called only when
            // visibility actually changes.
            if (!(this.model.HasStories()))
            {
                if (this.model.IsBusyWorking())
                {
                    if (!this.rushButton.shown)
                    {
                        this.rushButton.Show();
                    }
                }
                else if (this.rushButton.shown)
                {
                    this.rushButton.Hide();
                }
            }
            else if (this.rushButton.shown)
            {
                this.rushButton.Hide();
            }
            // Non-hunt models get their projected countdown and duration every frame. The world's
            // time machine flag is passed along with them.
            if (!(this.model is HuntExplore) && this.timeStatView != null)
            {
                this.timeStatView.SetTime(this.model.ProjectedCountdown(), this.model.ProjectedDuration(), Collection.GameData.World.TimeMashineEffect.IsActive());
            }
        }
    }
}
