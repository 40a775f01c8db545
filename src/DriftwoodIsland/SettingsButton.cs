/*
 * Settings button that shows or hides itself with the tutorial and keeps achievement badges
 * current. Once a second, a coroutine counts achievements that are unclaimed and complete,
 * together with up to three of the conditions they hang from. It then pushes that count to every
 * CounterView. OnEnable and UpdateAchievementCounter both stop the loop held in _coroutine before
 * starting a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland {
    [RequireComponent(typeof(CanvasGroup))]
    public class SettingsButton : UIBehaviour {
        [SerializeField]
        private CounterView[] counters;
        [SerializeField]
        private SettingsView settingsView;
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Set in Awake, and the static counter update does nothing until then.
        /// </summary>
        public static SettingsButton instance = null;

        protected override void Awake() {
            base.Awake();

            instance = this;
        }

        protected override void Start() {
            canvasGroup = GetComponent<CanvasGroup>();
            Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
            OnTutorialUpdate();
        }

        private void OnTutorialUpdate() {
            canvasGroup.interactable = Game.Instance.TutorialCanOpen("settings");
            // While the tutorial keeps settings closed, the button is invisible and
            // non-interactable, and OnClick repeats the same check.
            canvasGroup.alpha = canvasGroup.interactable ? 1 : 0;
        }

        private IEnumerator _coroutine;
        protected override void OnEnable() {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }
            // The loop is restarted on enable because deactivating the GameObject ends its
            // coroutines.
            StartCoroutine(_coroutine = UpdateCounters());
        }

        protected override void OnDisable() {
        }

        public static void UpdateAchievementCounter() {
            if (instance != null) {
                // Each call replaces the existing counting loop.
                if (instance._coroutine != null) {
                    instance.StopCoroutine(instance._coroutine);
                }
                instance.StartCoroutine(instance._coroutine = instance.UpdateCounters());
            }
        }

        /// <summary>
        /// A single cached one-second wait is reused by every pass of the loop.
        /// </summary>
        private WaitForSeconds _wait = new WaitForSeconds(1);
        public void OnClick() {
            if (!Game.Instance.TutorialCanOpen("settings")) {
                return;
            }

            settingsView.Show();

            AudioController.Play("button_click");
        }

        private IEnumerator UpdateCounters() {
            while (true) {
                // Waiting at the top of the loop means the first count arrives one second after
                // the loop starts.
                yield return _wait;

                int numOfAchievements = 0;
                List<Achievement> achievements = AchievementManager.instance.achievements;
                foreach (Achievement ach in achievements) {
                    bool isCompleted = true;
                    Achievement next = ach;
                    // Checks at most four links: the achievement and three conditions. Suppose A
                    // is done and its condition B is done, and B has no condition. The walk stops
                    // at null, and A counts if unclaimed. If B were not done, A would not count.
                    int i = 4;
                    while (next != null && i > 0) {
                        i--;
                        isCompleted &= next.IsCompleted;
                        if (!isCompleted) {
                            break;
                        }
                        else {
                            // Each step moves on to next.displayCondition.
                            next = next.displayCondition;
                        }
                    }
                    isCompleted &= !ach.IsClaimed;
                    if (isCompleted) {
                        numOfAchievements++;
                    }
                }
                foreach (CounterView counter in counters) {
                    // Each counter receives this object as the source along with the total.
                    counter.UpdateCount(gameObject, numOfAchievements);
                }
                continue;
            }
        }
    }
}
