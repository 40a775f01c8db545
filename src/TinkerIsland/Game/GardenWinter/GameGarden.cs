using UnityEngine;
using UnityEngine.Events;

namespace TinkerIsland.Game.GardenWinter {
    /// <summary>
    /// The winter garden that DialogGardenWinter loads from the prefab "GameGardenWinter", mostly
    /// for a story garden (groupId). As in the plain garden, a grown level stays won until the reward
    /// popup closes and then ends; OnLevelCompleted tells whether it was the last of levelCount, on
    /// which a story garden takes its win branch.
    /// </summary>
    public class GameGarden : TinkerIsland.Game.Garden.GardenBase {
        public UnityEvent<GardenRewardType, GardenRewardRarity, UnityAction<GameObject>> OnReward = new UnityEvent<GardenRewardType, GardenRewardRarity, UnityAction<GameObject>>();
        public UnityEvent<bool> OnLevelCompleted = new UnityEvent<bool>();

        public override void Init() {
            Init(null, null, false, GardenSettings.ParseJson(null));
        }

        public void Init(GardenSaveGame saveGame, string groupId, bool skipStory, GardenSettings gardenSettings) {
            GardenSaveGame gardenSave = saveGame ?? new GardenSaveGame();
            gardenSave.groupId = groupId;
            Begin(gardenSave, saveGame == null, skipStory, gardenSettings);
        }

        public GardenSaveGame GetSaveGame() {
            return (GardenSaveGame)save;
        }

        protected override void Reward(int type, int rarity) {
            OnReward.Invoke((GardenRewardType)type, (GardenRewardRarity)rarity, ShowReward);
        }

        protected override void Grown(int grownLevel) {
        }

        protected override void LevelCompleted(int completedLevel) {
            OnLevelCompleted.Invoke(completedLevel >= ((GardenSettings)settings).levelCount);
        }
    }
}
