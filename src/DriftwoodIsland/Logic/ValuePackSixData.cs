/*
 * A bundle that unlocks one Labor item and two Forage items, a wig and a weapon, chosen by
 * inspector IDs. Init loads the saved state and resolves them in order. OnPurchase resolves any
 * that are missing, unlocks them, refreshes the people, forage and labor views, marks the pack
 * bought, saves, and toasts the titles.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackSixData : ValuePackData
    {
        [SerializeField]
        private string getLaborId;
        [SerializeField]
        private string getWigId;
        [SerializeField]
        private string getWeaponId;

        public Labor labor;
        public Forage wig;
        public Forage weapon;

        public override string BundleTitle
        {
            get
            {
                // The title is fixed text from key 659 plus the bundle word, and it does not
                // depend on the resolved items.
                return $"{Localization.Get(659)} {Localization.Get(BUNDLE_TRANSLATION_ID)}";
            }
        }
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(658);
            }
        }

        public override void Init()
        {
            Load();

            // A null or unsealed object stops further lookups, and OnPurchase fills any field left
            // null.
            labor = Collection.GetObject<Labor>(getLaborId);
            if (labor == null || !labor.IsSealed())
                return;

            wig = Collection.GetObject<Forage>(getWigId);
            if (wig == null || !wig.IsSealed())
                return;

            weapon = Collection.GetObject<Forage>(getWeaponId);
            if (weapon == null || !weapon.IsSealed())
                return;
        }

        public override void OnPurchase()
        {
            if (labor == null)
                labor = Collection.GetObject<Labor>(getLaborId);

            labor.Unlock();

            if (weapon == null)
                weapon = Collection.GetObject<Forage>(getWeaponId);

            weapon.Unlock();

            if (wig == null)
                wig = Collection.GetObject<Forage>(getWigId);

            wig.Unlock();

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();
            Game.LaborView.Refresh();

            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            // Add toast message for notification
            string toastStr = string.Format(Localization.Get(581), string.Format("<font=\"pf_tempesta_seven_bold\">{0}</font>", labor.DescriptionInfo.Title), wig.DescriptionInfo.Title, weapon.DescriptionInfo.Title);
            // Key 581 receives the bold labor title, then the wig and weapon titles. The toast
            // shows for 2.5 seconds.
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }
    }
}
