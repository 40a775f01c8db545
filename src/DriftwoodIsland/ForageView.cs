/*
 * Shows a forage location as a side-list entry with a title, an icon, an amount and a countdown,
 * plus a list of what the location yields. Init builds the amount and time stat views once and
 * hooks up the button and language listeners. Clear removes those hooks and drops the stat views.
 * OnModelChange sets the icons and title, toggles the amount and timer by item type, and rebuilds
 * the gain list from the item's modifiers. Refresh then pushes the live amount, the countdown and
 * the selection look. OnModelChange dereferences the stat views, so Init must run before it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class ForageView : SideLocationView<Forage>
    {
        protected AmountStatView amountStatView;

        protected TimeStatView timeStatView;

        
        public override void Init()
        {
            // Clear runs first, so repeated Init calls do not stack a second click or language
            // listener.
            Clear();
            
            base.Init();


            // Stat views are only created when missing. Clear nulls them, so the next Init after a
            // Clear adds fresh ones.
            if (this.amountStatView == null)
            {
                this.amountStatView = this.mainStats.Add<AmountStatView>();
                this.amountStatView.ShowCurrent = true;
                this.amountStatView.ShowMax = true;
                this.amountStatView.ShowSign = false;
                this.amountStatView.CanAnimate = true;
                this.amountStatView.FullSprite = this.fullSprite;
            }

            if (this.timeStatView == null)
            {
                this.timeStatView = this.mainStats.Add<TimeStatView>();
                this.timeStatView.CanAnimate = true;
                this.timeStatView.Init();
            }

            this.amountStatView.Init();
            this.timeStatView.Init();

            this.GetComponent<Button>().onClick.AddListener(SelectThis);
            
            // Removing before adding keeps a single language subscription even if Init is called
            // without Clear.
            Localization.OnUpdate.RemoveListener(OnUpdateLanguage);
            Localization.OnUpdate.AddListener(OnUpdateLanguage);
        }

        /// <summary>
        /// Parameterless overload, used as the button's click listener.
        /// </summary>
        public void SelectThis()
        {
            SelectThis(null);
        }

        /// <summary>
        /// Blocked when the tutorial forbids selecting this location. During an active tutorial,
        /// the shared view is closed right after selecting and focusing this entry.
        /// </summary>
        public void SelectThis(PointerEventData data)
        {
            if (!Game.Instance.TutorialCanSelect(model.Id))
            {
                return;
            }
            bool isTutorialActive = Game.Instance.IsTutorialActive;
            Game.ForageView.Select(this);
            Game.ForageView.Focus(this);
            if (isTutorialActive)
            {
                Game.ForageView.Close();
            }
        }

        /// <summary>
        /// Re-localizes the title where possible. It then wraps the title between two copies of the
        /// same TMP sprite tag, each held to its line by nobr.
        /// </summary>
        private void OnUpdateLanguage()
        {
            if (model == null)
            {
                return;
            }
            // Generated names are kept as they are. A title id of 0 means there is nothing to look
            // up.
            if (string.IsNullOrEmpty(model.Generated) && model.DescriptionInfo.TitleId != 0)
            {
                model.DescriptionInfo.Title = Localization.Get(model.DescriptionInfo.TitleId);
            }
            nameTxt.text = string.Format("<nobr><i><b><sprite name=\"{0}\"></b></i> </nobr>{1}<nobr> <i><b><sprite name=\"{0}\"></b></i></nobr>", "general_scrollbar_detail2", model.DescriptionInfo.Title);

        }

        public override void OnModelChange()
        {
            if (model == null)
            {
                return;
            }
            // Sprites come from the shared ForageView; the timer reuses the amount view's full
            // sprite.
            this.amountStatView.FullSprite = Game.ForageView.FullSprite;
            this.amountStatView.IconSprite = Game.ForageView.IconSprite;
            this.timeStatView.FullSprite = this.amountStatView.FullSprite;

            // The icon and both shadows share one sprite.
            icon.sprite = iconShadowNormal.sprite = iconShadowActive.sprite = Collection.GetIcon<string>(this.model.IconInfo.IconId);
            // Icons are sized to the sprite rect's width and height.
            iconShadowActive.rectTransform.sizeDelta = new Vector2(iconShadowActive.sprite.rect.width, iconShadowActive.sprite.rect.height);
            iconShadowNormal.rectTransform.sizeDelta = new Vector2(iconShadowNormal.sprite.rect.width, iconShadowNormal.sprite.rect.height);
            icon.rectTransform.sizeDelta = new Vector2(this.icon.sprite.rect.width, this.icon.sprite.rect.height);


            // Runs the language update directly, so the title is current without waiting for a
            // language event.
            OnUpdateLanguage();

            base.OnModelChange();

            // Resources show the amount and timer, while tools, buffs and hats hide both. The two
            // views are toggled together, based on the amount view's state. Other item types leave
            // them as they were.
            if (this.model.ItemAmount.Item is Resource)
            {
                if (!this.amountStatView.gameObject.activeSelf)
                {
                    this.amountStatView.gameObject.SetActive(true);
                    this.timeStatView.gameObject.SetActive(true);
                }
            }

            if (this.model.ItemAmount.Item is Tool || this.model.ItemAmount.Item is Buff || this.model.ItemAmount.Item is Hat)
            {
                if (this.amountStatView.gameObject.activeSelf)
                {
                    this.amountStatView.gameObject.SetActive(false);
                    this.timeStatView.gameObject.SetActive(false);
                }
            }


            // The gain list is rebuilt from scratch on every model change.
            changableStats.Clear();

            int numberOfMods = 0;
            bool anyMods = false;


            // numberOfMods ends up holding the count for the last matching item type. After these
            // branches only anyMods is used, and it records whether any stat view was added.
            if (this.model.ItemAmount != null && this.model.ItemAmount.Item != null)
            {
                if (this.model.ItemAmount.Item is Resource)
                {
                    numberOfMods = 1;
                    anyMods = true;
                    ItemAmountStatView tmpItemMod = changableStats.Add<ItemAmountStatView>();
                    tmpItemMod.Init();
                    tmpItemMod.transform.SetAsFirstSibling();
                    tmpItemMod.Type = ChangeType.Gain;
                    tmpItemMod.ShowCurrent = true;
                    tmpItemMod.ShowMax = false;
                    tmpItemMod.ShowSign = true;
                    tmpItemMod.CanAnimate = true;
                    tmpItemMod.ItemAmount = this.model.ItemAmount;
                }

                if (this.model.ItemAmount.Item is Buff)
                {
                    Buff tmpBuff = (this.model.ItemAmount.Item as Buff);
                    numberOfMods = tmpBuff.Modifiers.Count;
                    // Walking backwards while moving each view to the front leaves the views in
                    // list order. With modifiers A, B, C: C is placed first, then B before it,
                    // then A, giving A, B, C. Modifiers that are neither skill nor energy are
                    // skipped.
                    for (int i = numberOfMods - 1; i >= 0; i--)
                    {
                        if (tmpBuff.Modifiers[i] is SkillModifier)
                        {
                            anyMods = true;
                            SkillModifierStatView tmpStatMod = changableStats.Add<SkillModifierStatView>();
                            tmpStatMod.Init();
                            tmpStatMod.transform.SetAsFirstSibling();
                            tmpStatMod.ShowCurrent = true;
                            tmpStatMod.ShowMax = false;
                            tmpStatMod.ShowSign = true;
                            tmpStatMod.CanAnimate = true;
                            tmpStatMod.SkillModifier = tmpBuff.Modifiers[i] as SkillModifier;
                        }
                        else if (tmpBuff.Modifiers[i] is EnergyModifier)
                        {
                            anyMods = true;
                            EnergyModifierStatView tmpStatMod = changableStats.Add<EnergyModifierStatView>();
                            tmpStatMod.Init();
                            tmpStatMod.transform.SetAsFirstSibling();
                            tmpStatMod.ShowCurrent = true;
                            tmpStatMod.ShowMax = false;
                            tmpStatMod.ShowSign = true;
                            tmpStatMod.CanAnimate = true;
                            tmpStatMod.EnergyModifier = tmpBuff.Modifiers[i] as EnergyModifier;
                        }
                    }
                }

                if (this.model.ItemAmount.Item is Tool)
                {
                    Tool tmpTool = (this.model.ItemAmount.Item as Tool);
                    numberOfMods = tmpTool.SkillModifiers.Count;
                    for (int i = numberOfMods - 1; i >= 0; i--)
                    {
                        anyMods = true;
                        SkillModifierStatView tmpStatMod = changableStats.Add<SkillModifierStatView>();
                        tmpStatMod.transform.SetAsFirstSibling();
                        tmpStatMod.ShowCurrent = true;
                        tmpStatMod.ShowMax = false;
                        tmpStatMod.ShowSign = true;
                        tmpStatMod.CanAnimate = true;
                        tmpStatMod.SkillModifier = tmpTool.SkillModifiers[i];
                    }
                }

                if (this.model.ItemAmount.Item is Hat)
                {
                    Hat tmpHat = (this.model.ItemAmount.Item as Hat);
                    numberOfMods = tmpHat.SkillModifiers.Count;
                    for (int i = numberOfMods - 1; i >= 0; i--)
                    {
                        anyMods = true;
                        SkillModifierStatView tmpStatMod = changableStats.Add<SkillModifierStatView>();
                        tmpStatMod.transform.SetAsFirstSibling();
                        tmpStatMod.ShowCurrent = true;
                        tmpStatMod.ShowMax = false;
                        tmpStatMod.ShowSign = true;
                        tmpStatMod.CanAnimate = true;
                        tmpStatMod.SkillModifier = tmpHat.SkillModifiers[i];
                    }
                }
            }

            // Only when at least one gain was added does a title go in front of all gains and a
            // spacer after them.
            if (anyMods)
            {
                GainTitleStatView tmpTitle = changableStats.Add<GainTitleStatView>();
                tmpTitle.transform.SetAsFirstSibling();

                SpacerStatView tmpSpacer = changableStats.Add<SpacerStatView>();
                tmpSpacer.transform.SetAsLastSibling();
            }
            // Amount and timer are moved to the very end, below the gain list and spacer.
            this.amountStatView.transform.SetAsLastSibling();
            this.timeStatView.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Pushes the current amount and the projected countdown and duration to the stat views,
        /// along with whether the world's time machine effect is active. It then swaps the shadow
        /// and background between their selected and normal looks.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            this.amountStatView.Amount = this.model.Amount;
            this.timeStatView.SetTime(this.model.ProjectedCountdown(), this.model.ProjectedDuration(), Collection.GameData.World.TimeMashineEffect.IsActive());

            if (this.selected)
            {
                this.iconShadowActive.enabled = true;
                this.iconShadowNormal.enabled = false;
                this.backSelected.gameObject.SetActive(true);
                this.backNormal.gameObject.SetActive(false);
            }
            else
            {
                this.iconShadowActive.enabled = false;
                this.iconShadowNormal.enabled = true;
                this.backSelected.gameObject.SetActive(false);
                this.backNormal.gameObject.SetActive(true);
            }
        }

        public override void Clear()
        {
            // Detaches both listeners added by Init and drops the stat views, so the next Init
            // recreates them.
            this.GetComponent<Button>().onClick.RemoveListener(SelectThis);
            Localization.OnUpdate.RemoveListener(OnUpdateLanguage);
            this.amountStatView = null;
            this.timeStatView = null;
            base.Clear();
        }
    }
}
