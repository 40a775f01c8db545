/*
 * Collects developer shortcuts that act directly on the game's shared state: topping up resources
 * and skills, unlocking objects, turning on world feature flags, generating birds, creating
 * stories, and building or opening card packs. Public fields hold the inputs that the story and
 * booster methods read. Changes to collection objects are followed by a refresh of the affected
 * view groups so the UI shows them.
 */
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using DriftwoodIsland;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland {

    [System.Serializable]
    public class Sandbox : MonoBehaviour {
        #region Functions
        public void DevTools() {
            SettingsView.ShowDevTools(true);
        }

        public void CancelTutorial() {
            Game.Tutorial.Cancel();
        }

        public void GodMode() {
            // Raises every resource's maximum and current amount by 100 and unlocks it. Then adds
            // 10 to max and current for each person's skill whose max is above zero, so skills
            // with a zero max stay at zero.
            var resources = Collection.GetGroup<Resource>("resource");
            resources.ForEach(x => {
                x.Amount.Max += 100;
                x.Amount.RawCurrent += 100;
                x.Unlock();
            });
            var people = Collection.GetGroup<Person>("person");
            people.ForEach(x => {
                foreach (Skill skill in x.Skills) {
                    if (skill.Max > 0) {
                        skill.Max += 10;
                        skill.RawCurrent += 10;
                    }
                }
            });
            // Both lists are cast to Base so that one refresh path can find the groups to redraw.
            Refresh(resources.ConvertAll(x => (Base)x));
            Refresh(people.ConvertAll(x => (Base)x));
        }

        public void Unlock(string id) {
            var obj = Collection.GetObject(id);
            obj.Unlock();
            Refresh(obj);
        }

        /// <summary>
        /// Each id is unlocked and refreshed on its own, so a list triggers one refresh per id.
        /// </summary>
        public void Unlock(List<string> ids) {
            foreach (var id in ids) {
                Unlock(id);
            }
        }

        public void UseNewBuyerPack() {
            Collection.GameData.World.UseNewBuyerPack = true;
        }
        public void UseParts() {
            Collection.GameData.World.UseParts = true;

            // Unlike the other flag setters, enabling parts also redraws the explore view.
            Game.ExploreView.Refresh();
        }

        public void UseGarden() {
            Collection.GameData.World.UseGarden = true;
        }

        public void UseBottle() {
            Collection.GameData.World.UseBottle = true;
        }

        public void UseSteamEngine() {
            Collection.GameData.World.UseSteamEngine = true;
        }


        private void Refresh(Base obj) {
            Refresh(new List<Base>() { obj });
        }

        private void Refresh(List<Base> list) {
            var groups = Game.GetGroupsToBeRefreshed(list);
            foreach (var group in groups) {
                group.Refresh();
            }
        }

        public void CheckWant(string id) {

        }
        
        #endregion

        #region Properties
        public RarityType rarityType;
        #endregion

        #region Birds
        public void GenerateBird(SkillType birdType, RarityType rarityType) {
            var bird = GardenHelper.GenerateBird(birdType, rarityType);
            Collection.AddObject(bird);
            Game.PeopleView.Refresh();
            // The bird is added to the collection before the refresh, so the view can then select
            // it.
            Game.PeopleView.Group.Select(bird);
        }
        #endregion

        #region Functions
        public void CreateStory() {
            // An empty triggerID gives no location, and an object that is not a Location also
            // comes out null through the as cast. A null peopleIds list passes null for the
            // people.
            var location = string.IsNullOrEmpty(triggerID) ? null : Collection.GetObject(triggerID) as Location;
            var people = peopleIds == null ? null : peopleIds.ConvertAll(Collection.GetObject<Person>).ToList();
            Commands.CreateStory(storyID, location, people);
        }

        public List<string> peopleIds = new List<string>();
        #endregion

        #region Properties
        public string storyID = string.Empty;
        public string triggerID = string.Empty;
        #endregion

        #region Properties
        public string unlockStr = string.Empty;
        public string wantStr = string.Empty;
        #endregion

        #region Bird2
        public SkillType birdType = SkillType.BUILD;
        #endregion

        #region Functions
        public void CreateBooster() {
            // The pack is kept in currentBooster so it can be inspected or passed to OpenBooster
            // later.
            currentBooster = GardenHelper.CreateCardPack(false);
            foreach (var card in currentBooster) {
               Log.log(card, card);
            }
        }

        public List<CardInfo> currentBooster;

        public void OpenBooster(List<CardInfo> booster) {
            GardenHelper.OpenCardPackFromStore(booster, null);
        }
        #endregion

    }
}
