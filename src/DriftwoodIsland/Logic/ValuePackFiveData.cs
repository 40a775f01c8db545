/*
 * A bundle that unlocks one character, one Forage item and one Labor item, each chosen by an
 * inspector ID. Init loads the saved state and resolves the three objects in order. OnPurchase
 * resolves any that are still missing, unlocks them, refreshes the people, forage and labor views,
 * marks the pack bought, saves, and toasts their titles.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackFiveData : ValuePackData
    {
        [SerializeField]
        private string getCharacterId;
        [SerializeField]
        private string getWeaponId;
        [SerializeField]
        private string getMechId;

        public Person person;
        public Forage weapon;
        public Labor mech;

        public override string BundleTitle => person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null ? $"{person.DescriptionInfo.Title} {Localization.Get(BUNDLE_TRANSLATION_ID)}" : $"{Localization.Get(BUNDLE_TRANSLATION_ID)}";
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(645);
            }
        }

        public override void Init()
        {
            Load();

            // A missing or unsealed object stops the chain, and the later fields stay null until
            // OnPurchase looks them up.
            person = Collection.GetObject<Person>(getCharacterId);
            if (person == null || !person.IsSealed())
                return;

            weapon = Collection.GetObject<Forage>(getWeaponId);
            if (weapon == null || !weapon.IsSealed())
                return;

            mech = Collection.GetObject<Labor>(getMechId);
            if (mech == null || !mech.IsSealed())
                return;
        }

        public override void OnPurchase()
        {
            if (person == null)
                person = Collection.GetObject<Person>(getCharacterId);

            person.Unlock();

            if (weapon == null)
                weapon = Collection.GetObject<Forage>(getWeaponId);

            weapon.Unlock();

            if (mech == null)
                mech = Collection.GetObject<Labor>(getMechId);

            mech.Unlock();

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();
            Game.LaborView.Refresh();

            // isDiscount is cleared on this copy, but WriteSettings does not store it.
            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            // Add toast message for notification
            string toastStr = string.Format(Localization.Get(581), "<font=\"pf_tempesta_seven_bold\">" + person.DescriptionInfo.Title + "</font>", weapon.DescriptionInfo.Title, mech.DescriptionInfo.Title );
            // Key 581 receives the bold character title, then the weapon and mech titles. The
            // toast shows for 2.5 seconds.
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }
    }
}
