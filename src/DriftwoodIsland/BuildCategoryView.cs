/*
 * Connects a build category's tab toggle to its content panel. The listener is added while the
 * view is enabled and removed on disable, so re-enabling does not stack handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using OblaVan;

namespace DriftwoodIsland {
    public class BuildCategoryView : BasicView {
        public ScrollRect scrollRect;

        [SerializeField] protected RectTransform content;
        [SerializeField] protected BuildTabView tab;

        public RectTransform Content {
            get {
                return content;
            }
        }

        public BuildTabView Tab {
            get {
                return tab;
            }
        }

        /// <summary>
        /// Stored on the tab, not here, so the count shows on the tab itself.
        /// </summary>
        public int Count {
            get {
                return tab.Count;
            }
            set {
                tab.Count = value;
            }
        }

        protected override void OnEnable() {
            tab.Toggle.onValueChanged.AddListener(OnToggle);
        }

        protected override void OnDisable() {
            tab.Toggle.onValueChanged.RemoveListener(OnToggle);
        }

        /// <summary>
        /// Turning the tab on shows it, plays a click sound and shows the content. Turning it off
        /// first clears the build view's new-item tags, then hides the tab and the content.
        /// </summary>
        public void OnToggle(bool isOn) {
            if (isOn) {
                tab.Show();
                AudioController.Play("button_click");
                content.gameObject.SetActive(true);
            } else {
                Game.BuildView.ClearTags();
                tab.Hide();
                content.gameObject.SetActive(false);
            }
        }

        public override void Refresh() {
            base.Refresh();
        }
    }
}
