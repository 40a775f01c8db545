using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TinkerIsland.Game.Garden {
    /// <summary>
    /// The plain garden that GameGarden and the winter GameGarden share. A level is a row of plots;
    /// each move waters one plot (Water) until every plant is grown. A watering may let another
    /// half-grown plant wilt a step, so moves can run out: BuyMoves pays gems for more through
    /// OnSpendGems, Retry starts the level again. A grown level rolls a reward, whose card view the
    /// dialog hands back into the popup; ClosePopup gives the view back, and no plot is watered while
    /// the popup shows it. The state lives here, and SaveLocal copies it into the save that
    /// GetSaveGame returns.
    /// </summary>
    public abstract class GardenBase : GameBase {
        public Camera cameraFront;
        public TextMeshProUGUI status;
        public GardenPopup popup = new GardenPopup();

        public UnityEvent OnClose = new UnityEvent();
        public UnityEvent<GameObject> OnRewardDestroy = new UnityEvent<GameObject>();
        public UnityEvent<int, string, string, UnityAction<bool>> OnSpendGems = new UnityEvent<int, string, string, UnityAction<bool>>();
        public UnityEvent<string> OnStory = new UnityEvent<string>();
        public UnityEvent<string, Dictionary<string, object>> OnAnalytics = new UnityEvent<string, Dictionary<string, object>>();
        public UnityEvent OnPackEvent = new UnityEvent();
        public UnityEvent OnCharactersUnlock = new UnityEvent();

        protected GardenSaveGame save;
        protected GardenSettings settings;
        protected int level;
        protected int moves;
        protected List<int> plots = new List<int>();
        // True from the growing of the last plant until the level ends.
        protected bool won;
        bool storyPending;

        /// <summary>
        /// A fresh garden starts with the intro story on OnShow unless skipStory.
        /// </summary>
        protected void Begin(GardenSaveGame saveGame, bool fresh, bool skipStory, GardenSettings gardenSettings) {
            save = saveGame;
            settings = gardenSettings;
            storyPending = fresh && !skipStory && !string.IsNullOrEmpty(settings.introStory);
            level = Mathf.Max(save.levelId, 1);

            if (save.plots.Count == 0) {
                StartLevel();
            } else {
                moves = save.moves;
                plots = new List<int>(save.plots);
                won = AllGrown();
            }

            SaveLocal();
            Refresh();
        }

        public override void Destroy() {
            GiveBackView();
        }

        public void OnShow() {
            if (storyPending) {
                storyPending = false;
                OnStory.Invoke(settings.introStory);
            }
            Refresh();
        }

        public void NextLevel(int count) {
            level += count;
            StartLevel();
            Refresh();
        }

        public void SaveLocal() {
            save.levelId = level;
            save.moves = moves;
            save.plots = new List<int>(plots);
        }

        public void Water(int plot) {
            if (won || popup.HasContent || moves <= 0 || plot < 0 || plot >= plots.Count || plots[plot] >= settings.growth) {
                Debug.Log("Garden: plot " + plot + " cannot be watered now");
                return;
            }

            moves--;
            plots[plot]++;

            if (Random.value < settings.wiltChance) {
                Wilt(plot);
            }

            if (AllGrown()) {
                Win();
            }

            SaveLocal();
            Refresh();
        }

        /// <summary>
        /// The moves come only once the dialog reports the gems paid.
        /// </summary>
        public void BuyMoves() {
            if (won) {
                return;
            }

            OnSpendGems.Invoke(settings.extraMovesCost, "garden_moves", "garden_level_" + level, paid => {
                if (paid) {
                    moves += settings.extraMoves;
                    SaveLocal();
                    Refresh();
                }
            });
        }

        public void Retry() {
            if (won) {
                return;
            }

            Analytics("garden_level_fail");
            StartLevel();
            SaveLocal();
            Refresh();
        }

        public void OpenPack() {
            OnPackEvent.Invoke();
        }

        public void Close() {
            OnClose.Invoke();
        }

        /// <summary>
        /// Gives the reward view back, and ends a level that waits for it.
        /// </summary>
        public void ClosePopup() {
            GiveBackView();

            if (won) {
                EndLevel();
            }
            Refresh();
        }

        /// <summary>
        /// Invokes the game's OnReward with its own enums (type 0 essence, 1 to 4 the birds).
        /// </summary>
        protected abstract void Reward(int type, int rarity);

        /// <summary>
        /// Called after the reward of a grown level: the level may end at once or wait for the popup.
        /// </summary>
        protected abstract void Grown(int grownLevel);

        protected abstract void LevelCompleted(int completedLevel);

        protected void ShowReward(GameObject view) {
            popup.content = view;
            Refresh();
        }

        protected void EndLevel() {
            int done = level;
            NextLevel(1);
            SaveLocal();
            LevelCompleted(done);
        }

        void StartLevel() {
            won = false;
            plots.Clear();

            int count = Mathf.Min(settings.plots + level - 1, settings.maxPlots);
            for (int i = 0; i < count; i++) {
                plots.Add(0);
            }
            moves = count * settings.growth + settings.spareMoves;

            Analytics("garden_level_start");
        }

        void Wilt(int watered) {
            List<int> halfGrown = new List<int>();
            for (int i = 0; i < plots.Count; i++) {
                if (i != watered && plots[i] > 0 && plots[i] < settings.growth) {
                    halfGrown.Add(i);
                }
            }

            if (halfGrown.Count > 0) {
                plots[halfGrown[Random.Range(0, halfGrown.Count)]]--;
            }
        }

        bool AllGrown() {
            return plots.TrueForAll(p => p >= settings.growth);
        }

        void Win() {
            won = true;
            Analytics("garden_level_complete");

            int type = Random.value < settings.essenceChance ? 0 : Random.Range(1, 5);
            int rarity = 0;
            float roll = Random.value;
            while (rarity < 2 && rarity < settings.rarityChances.Count && roll >= settings.rarityChances[rarity]) {
                roll -= settings.rarityChances[rarity];
                rarity++;
            }
            Reward(type, rarity);

            if (level == settings.essenceLevel) {
                OnCharactersUnlock.Invoke();
            }
            Grown(level);
        }

        void GiveBackView() {
            GameObject view = popup.content;
            popup.content = null;

            if (view != null) {
                OnRewardDestroy.Invoke(view);
            }
        }

        void Analytics(string eventId) {
            OnAnalytics.Invoke(eventId, new Dictionary<string, object> { { "level", level } });
        }

        protected void Refresh() {
            if (status == null) {
                return;
            }

            string grown = string.Join(" ", plots.ConvertAll(p => p + "/" + settings.growth).ToArray());
            string state = won ? "  Grown!" : (moves == 0 ? "  Out of moves" : "");
            status.text = string.Format("Level {0}  Moves {1}  Plots {2}{3}", level, moves, grown, state);
        }
    }
}
