/*
 * A bundle granting gems, potions and the character named by getCharacterId. Init loads the saved
 * state and resolves the character for BundleTitle. OnPurchase credits the gems, unlocks the
 * character, creates the potions, refreshes the views, marks the pack bought, saves, then shows a
 * toast and plays a sound.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackOneData : ValuePackData
    {
        public string getCharacterId;
        [HideInInspector]
        public Person person;

        public int getGemsAmount;
        public int getPotionAmount;
        public int getPotionValue;

        /// <summary>
        /// Shows the character title plus the bundle word only once the character and its title are
        /// found; otherwise it shows the bundle word alone.
        /// </summary>
        public override string BundleTitle => person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null ? $"{person.DescriptionInfo.Title} {Localization.Get(BUNDLE_TRANSLATION_ID)}" : $"{Localization.Get(BUNDLE_TRANSLATION_ID)}";
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(346);
            }
        }

        public override void Init()
        {
            Load();

            person = Collection.GetObject<Person>(getCharacterId);
            if (person == null || !person.IsSealed())
                return;
        }

        public override void OnPurchase()
        {
            base.OnPurchase();

            Resource gems = Collection.GetObject<Resource>("resource_gem");
            // Credits a Change whose current is getGemsAmount, recorded as a Buy with this source
            // text.
            gems.Change(new Change() { current = getGemsAmount }, ResourceChangeType.Buy, "ValuePack purchase", null);

            // Resolved here as well, in case Init did not run.
            if (person == null)
                person = Collection.GetObject<Person>(getCharacterId);

            person.Unlock();

            BuffHelper.GenerateBuyerPackPotion(getPotionValue, getPotionAmount);

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();
            Game.ResourcesView.Refresh();

            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            // Add toast message for notification
            string toastStr = string.Format(Localization.Get(185), "<font=\"pf_tempesta_seven_bold\">" + person.DescriptionInfo.Title + "</font>", getGemsAmount, getPotionAmount);
            // Key 185 takes the bold title, the gem count and the potion count. The toast lasts
            // 2.5 seconds.
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }
    }
}
