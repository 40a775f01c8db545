using UnityEngine;
using UnityEngine.Events;

namespace TinkerIsland.Game.Garden {
    /// <summary>
    /// The garden mini-game that DialogGarden loads from the prefab "GameGarden"; its levels never
    /// end. A grown level stays won until the reward popup closes; then the next level starts and
    /// OnLevelCompleted lets the dialog save. A dialog closed before that moves on a level itself.
    /// </summary>
    public class GameGarden : GardenBase {
        public UnityEvent<GardenRewardType, GardenRewardRarity, UnityAction<GameObject>> OnReward = new UnityEvent<GardenRewardType, GardenRewardRarity, UnityAction<GameObject>>();
        public UnityEvent OnCageUnlock = new UnityEvent();
        public UnityEvent OnLevelCompleted = new UnityEvent();

        public override void Init() {
            Init(null, false, GardenSettings.ParseJson(null));
        }

        public void Init(GardenSaveGame saveGame, bool skipStory, GardenSettings gardenSettings) {
            Begin(saveGame ?? new GardenSaveGame(), saveGame == null, skipStory, gardenSettings);
        }

        public GardenSaveGame GetSaveGame() {
            return save;
        }

        protected override void Reward(int type, int rarity) {
            OnReward.Invoke((GardenRewardType)type, (GardenRewardRarity)rarity, ShowReward);
        }

        protected override void Grown(int grownLevel) {
            if (grownLevel == settings.cageLevel) {
                OnCageUnlock.Invoke();
            }
        }

        protected override void LevelCompleted(int completedLevel) {
            OnLevelCompleted.Invoke();
        }
    }
}
