/*
 * Renders one map location as a clickable tile. It places the tile at its slot's position and
 * size, and pulses a selector while the tile is selected. Refresh picks what the tile shows: an
 * enemy animation, a garden animation, or a status icon (discover, search or completed). An enemy
 * outranks a garden, and either one hides the icon. Pointer input forwards selection and focus to
 * the shared Game.ExploreView, and a quick press-and-release closes that view. The cached slot is
 * dropped on every model change, so the next Refresh looks it up again.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.EventSystems;
using DG.Tweening;
using OblaVan;

namespace DriftwoodIsland
{
    public class ExploreView : BasicLocationView<Explore>, 
        IPointerDownHandler, 
        IPointerClickHandler
    {
        /// <summary>
        /// Enemy and garden are read again from the model on each Refresh. The animation fields
        /// hold the views that are instantiated lazily and then reused.
        /// </summary>
        protected Enemy enemy;
        protected EnemyAnimation enemyAnimation;
        protected Garden garden;
        protected GardenAnimation gardenAnimation;
        protected int numOfStories;

        [SerializeField]
        protected Button button;
        [SerializeField]
        protected RectTransform container;
        [SerializeField]
        protected RectTransform selector;
        [SerializeField]
        protected Image image;
        [SerializeField]
        protected Sprite discover;
        [SerializeField]
        protected Sprite search;
        [SerializeField]
        protected Sprite fight;
        [SerializeField]
        protected Sprite completed;
        [SerializeField]
        protected PeopleStatView peopleStatView;

        /// <summary>
        /// Times of the last press and the last click. OnPointerClick compares them to tell a tap
        /// from a hold.
        /// </summary>
        protected System.DateTime downTime;
        protected System.DateTime upTime;

        protected Slot slot;
        public Slot Slot
        {
            get
            {
                return this.slot;
            }
            set
            {
                this.slot = value;
            }
        }

        protected bool isVisible = true;

        /// <summary>
        /// Does nothing when the tutorial forbids selecting this location. Otherwise it records the
        /// press time, then selects and focuses this location in the shared view. During a tutorial
        /// the view is closed straight away.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!Game.Instance.TutorialCanSelect(model.Id))
            {
                return;
            }
            // The tutorial flag is captured before Select and Focus run, so the close decision
            // uses the state at press time.
            bool isTutorialActive = Game.Instance.IsTutorialActive;

            downTime = Hourglass.ProjectedNow;
            Game.ExploreView.Select(this.model);
            Game.ExploreView.Focus(this);
            if (isTutorialActive)
            {
                Game.ExploreView.Close();
            }
        }

        /// <summary>
        /// A click within 0.3 seconds of the press closes the shared view. A press at 10.00 s and a
        /// release at 10.25 s closes it; a release at 10.40 s does not. downTime is only set when
        /// OnPointerDown passed the tutorial check, so a blocked press leaves the earlier time in
        /// place.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            upTime = Hourglass.ProjectedNow;

            if ((float)(upTime.Subtract(downTime).TotalSeconds) < 0.3f)
            {
                Game.ExploreView.Close();
            }
        }
        
        public override void Init()
        {
        }

        public override void OnModelChange()
        {
            base.OnModelChange();
            // Clearing the slot makes the next Refresh fetch the slot that belongs to the new
            // model.
            this.slot = null;
        }

        public override void Refresh()
        {
            base.Refresh();

            // Lazy slot lookup. When no slot is found, the tile keeps its previous position and
            // size.
            if(this.Slot == null)
                this.slot = this.model.GetSlotBySlotId();

            if (this.Slot != null)
            {
                // Position and size are rounded to whole units, so 12.6 becomes 13.
                this.rectTransform.anchoredPosition = new Vector2(Mathf.Round(this.Slot.PosX), Mathf.Round(this.Slot.PosY));
                this.rectTransform.sizeDelta = new Vector2(Mathf.Round(this.Slot.SizeX), Mathf.Round(this.Slot.SizeY));
            }

            if (selected)
            {
                // On first show the selector starts at 10x12. It then yoyos forever between that
                // and 16x18, taking 0.4 s each way. The IsTweening check stops a new loop stacking
                // up on every Refresh.
                if (!this.selector.gameObject.activeSelf)
                {
                    this.selector.gameObject.SetActive(true);
                    this.selector.sizeDelta = new Vector2(10f, 12f);
                }
                if(!DG.Tweening.DOTween.IsTweening(this.selector))
                    this.selector.DOSizeDelta(new Vector2(16f,18f), 0.4f).SetEase<DG.Tweening.Tweener>(Ease.InOutSine).SetLoops<DG.Tweening.Tweener>(-1,LoopType.Yoyo);
            }
            else
            {
                // The tween is killed before the selector is hidden, so the next selection
                // restarts from 10x12.
                this.selector.DOKill();
                if (this.selector.gameObject.activeSelf)
                {
                    this.selector.gameObject.SetActive(false);
                }
            }
            
            bool hasEnemy = false;
            bool hasGarden = false;

            // Discover icon: the location is in discover mode and its amount is either unlimited
            // or not yet full.
            bool hasDiscover = model.IsDiscover() && (!model.Discover.Amount.IsFull() && !model.Discover.Amount.Unlimited || model.Discover.Amount.Unlimited);
            // Search icon: either a full discover with no available parts in a world that does not
            // use parts, or search mode with parts left.
            bool hasSearch = (model.IsDiscover() && model.Discover.Amount.IsFull() && !model.HasAvailableParts() && !Collection.GameData.World.UseParts) || (model.IsSearch() && model.HasAvailableParts());
            // Completed icon: a full, limited discover or a search with no parts left, in both
            // cases only when the world uses parts. The three flags can overlap; the icon chain
            // below decides which one is shown.
            bool hasCompleted = (model.IsDiscover() && model.Discover.Amount.IsFull() && !model.HasAvailableParts() && Collection.GameData.World.UseParts && !model.Discover.Amount.Unlimited) || (model.IsSearch() && !model.HasAvailableParts() && Collection.GameData.World.UseParts);

            // Enemy and garden are only looked up when the location has at least one story. With
            // no stories, or a null list, both are cleared.
            this.numOfStories = model.Stories != null ? model.Stories.Count : 0;
            if (this.numOfStories > 0)
            {
                this.enemy = model.GetEnemy();
                this.garden = model.GetGarden();
            }
            else
            {
                this.enemy = null;
                this.garden = null;
            }

            // An enemy only counts when it has a person, and it then suppresses all three icons.
            // Otherwise the existing enemy animation is detached and forgotten, so a later enemy
            // creates a new instance.
            if (enemy != null && enemy.person != null)
            {
                hasDiscover = false;
                hasSearch = false;
                hasCompleted = false;
                hasEnemy = true;
            }
            else
            {
                if (enemyAnimation != null)
                {
                    enemyAnimation.Enemy = null;
                    enemyAnimation = null;
                }
                enemy = null;
            }

            // A garden also suppresses the icons. Without a garden, the garden animation keeps its
            // instance but loses its garden.
            if (garden != null)
            {
                hasDiscover = false;
                hasSearch = false;
                hasCompleted = false;
                hasGarden = true;
            }
            else
            {
                if (gardenAnimation != null)
                {
                    gardenAnimation.Garden = null;
                }
                garden = null;
            }
            
            // Starts from the current override, so the enemy and garden branches keep whatever
            // sprite the hidden image already had.
            Sprite overlay = this.image.overrideSprite;

            if (hasEnemy)
            {
                if (this.image.gameObject.activeSelf)
                {
                    this.image.gameObject.SetActive(false);
                }

                // Each animation prefab is loaded from Resources only once per view, then parented
                // into statsContainer at its origin.
                if (this.enemyAnimation == null)
                {
                    GameObject tmpEnemyView = GameObject.Instantiate(Resources.Load("EnemyAnimation")) as GameObject;
                    this.enemyAnimation = tmpEnemyView.GetComponent<EnemyAnimation>();
                    this.enemyAnimation.transform.SetParent(this.statsContainer, false);
                    (this.enemyAnimation.transform as RectTransform).anchoredPosition = Vector2.zero;
                }
                this.enemyAnimation.Enemy = this.enemy;
            }
            else if (hasGarden)
            {
                if (this.image.gameObject.activeSelf)
                {
                    this.image.gameObject.SetActive(false);
                }

                if (this.gardenAnimation == null)
                {
                    GameObject tmpGardenView = GameObject.Instantiate(Resources.Load("GardenAnimation")) as GameObject;
                    this.gardenAnimation = tmpGardenView.GetComponent<GardenAnimation>();
                    this.gardenAnimation.transform.SetParent(this.statsContainer, false);
                    (this.gardenAnimation.transform as RectTransform).anchoredPosition = Vector2.zero;
                }
                this.gardenAnimation.Garden = this.garden;
            }
            else if(!hasEnemy && !hasGarden)
            {
                if (!this.image.gameObject.activeSelf)
                {
                    this.image.gameObject.SetActive(true);
                }
                // Reset to null before the chain. With all three flags set, completed wins over
                // search, and search wins over discover. With none set, the image shows its plain
                // sprite.
                overlay = null;

                if (hasDiscover && overlay != this.discover)
                {
                    overlay = this.discover;
                }
                if (hasSearch && overlay != this.search)
                {
                    overlay = this.search;
                }
                else if (!hasSearch && overlay == this.search)
                {
                    overlay = null;
                }
                if (hasCompleted && overlay != this.completed)
                {
                    overlay = this.completed;
                }
                else if (!hasCompleted && overlay == this.completed)
                {
                    overlay = null;
                }
            }
            this.image.overrideSprite = overlay;

            // The people badge shows only for an occupied location. It displays the assignment's
            // head count, or 0 when there is no assignment or no people list.
            if (model.IsOccupied())
            {
                if (!this.peopleStatView.gameObject.activeSelf)
                {
                    this.peopleStatView.gameObject.SetActive(true);
                }
                this.peopleStatView.SetText(this.model.Assignment != null && this.model.Assignment.People != null ? this.model.Assignment.People.Count : 0, PeopleStatType.Person);
            }
            else if (this.peopleStatView.gameObject.activeSelf)
            {
                this.peopleStatView.gameObject.SetActive(false);
            }
        }
    }
}
