/*
 * A bundle that unlocks a character plus a hat and a tool, all picked by inspector IDs. Init loads
 * the saved state and resolves the three objects in turn. OnPurchase makes sure each one is
 * resolved, unlocks them, refreshes the people and forage views, marks the pack bought, saves,
 * shows a toast, and plays the collect sound.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackTwoData : ValuePackData
    {
        [SerializeField]
        private string getCharacterId;
        [SerializeField]
        private string getHatId;
        [SerializeField]
        private string getToolId;

        public Person person;
        public Forage hatForage;
        public Forage toolForage;

        public override string BundleTitle => person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null ? $"{person.DescriptionInfo.Title} {Localization.Get(BUNDLE_TRANSLATION_ID)}" : $"{Localization.Get(BUNDLE_TRANSLATION_ID)}";
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(347);
            }
        }

        public override void Init()
        {
            Load();

            // Lookups stop at the first missing or unsealed object, so hatForage and toolForage
            // may stay null here.
            person = Collection.GetObject<Person>(getCharacterId);
            if (person == null || !person.IsSealed())
                return;

            hatForage = Collection.GetObject<Forage>(getHatId);
            if (hatForage == null || !hatForage.IsSealed())
                return;

            toolForage = Collection.GetObject<Forage>(getToolId);
            if (toolForage == null || !toolForage.IsSealed())
                return;
        }

        public override void OnPurchase()
        {
            // Init may have stopped early, so each object is looked up again if it is still null.
            if (person == null)
                person = Collection.GetObject<Person>(getCharacterId);

            person.Unlock();

            if (hatForage == null)
                hatForage = Collection.GetObject<Forage>(getHatId);

            hatForage.Unlock();

            if (toolForage == null)
                toolForage = Collection.GetObject<Forage>(getToolId);

            toolForage.Unlock();

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();

            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            // Add toast message for notification
            string toastStr = string.Format(Localization.Get(344), "<font=\"pf_tempesta_seven_bold\">" + person.DescriptionInfo.Title + "</font>", toolForage.DescriptionInfo.Title, hatForage.DescriptionInfo.Title);
            // Key 344 takes the bold character title, then the tool and hat titles. The toast
            // shows for 2.5 seconds.
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }
    }
}
