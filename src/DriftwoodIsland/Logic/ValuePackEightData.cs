/*
 * A bundle that grants gems, potions made through BuffHelper, and the character named by
 * getCharacterId. Init loads the saved state and resolves the character, and BundleTitle then puts
 * that character's title before the bundle word. OnPurchase applies every reward, refreshes the
 * views, marks the pack bought, saves, and shows a toast.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackEightData : ValuePackData
    {
        public string getCharacterId;
        [HideInInspector]
        public Person person;

        public int getGemsAmount;
        public int getPotionAmount;
        public int getPotionValue;

        /// <summary>
        /// Until Init finds a character with a title, only the bundle word is shown.
        /// </summary>
        public override string BundleTitle => person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null ? $"{person.DescriptionInfo.Title} {Localization.Get(BUNDLE_TRANSLATION_ID)}" : $"{Localization.Get(BUNDLE_TRANSLATION_ID)}";
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(675);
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
            gems.Change(new Change() { current = getGemsAmount }, ResourceChangeType.Buy, "ValuePack purchase", null);

            // Init may not have run, so the character is resolved here if it is still null.
            if (person == null)
                person = Collection.GetObject<Person>(getCharacterId);

            person.Unlock();

            BuffHelper.GenerateBuyerPackPotion(getPotionValue, getPotionAmount);

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();
            Game.ResourcesView.Refresh();

            // Save persists isBought, but isDiscount is not one of the values WriteSettings
            // stores.
            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            // Add toast message for notification
            string toastStr = string.Format(Localization.Get(185), "<font=\"pf_tempesta_seven_bold\">" + person.DescriptionInfo.Title + "</font>", getGemsAmount, getPotionAmount);
            // The message built above shows for 2.5 seconds. Key 185 receives the bold title, the
            // gem count and the potion count.
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }
    }
}
