/*
 * Save-game list UI and a data updater. SaveGameItem shows one save: setting Path derives the
 * displayed name, and setting the name or the autosave flag repaints the row's color and text
 * field. SaveGameManager is a singleton panel that hides itself on Awake. Its UpdateXML downloads
 * from the configured address and, when the request reports no error, upgrades the collection
 * factory and restores the button label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PathologicalGames;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland {
    public class SaveGameItem : BasicView {
        [SerializeField]
        protected Image background;
        [SerializeField]
        protected Color autosaveColor;
        [SerializeField]
        protected Color customColor;

        private string path;
        /// <summary>
        /// The name is derived from the path by SaveLoadUtil, and assigning it triggers Refresh.
        /// </summary>
        public string Path {
            get { return path; }
            set {
                path = value;
                SaveGameName = SaveLoadUtil.GetNameFromPath(path);
            }
        }

        private string saveGameName;
        public string SaveGameName {
            get { return saveGameName; }
            set {
                saveGameName = value;
                Refresh();
            }
        }

        [SerializeField]
        protected InputField inputField;

        private bool isAutosave;
        public bool IsAutosave {
            get { return isAutosave; }
            set {
                isAutosave = value;
                Refresh();
            }
        }

        public override void Refresh() {
            base.Refresh();

            // Autosaves and custom saves are told apart only by background color.
            background.color = IsAutosave ? autosaveColor : customColor;

            inputField.text = saveGameName;
        }

        public void Delete() {
        }
        public void Save() {
        }
        public void Load() {
        }
    }

    public class SaveGameManager : BasicView {
        public static SaveGameManager instance;

        [SerializeField]
        protected RectTransform content;


        [SerializeField]
        protected TextMeshProUGUI updateXMLText;
        [SerializeField]
        protected Button updateXMLButton;
        protected List<SaveGameItem> viewList = new List<SaveGameItem>();

        [SerializeField]
        private string url = "http://www.studio.example/data/driftwoodisland/driftwoodisland.xml";

        protected override void Awake() {
            // The manager hides itself as soon as it is registered, so it stays inactive until
            // Show is called.
            instance = this;
            Hide();
        }
        protected override void Start() {
            Refresh();
        }
        public void Save() {
            Refresh();
        }
        public void UpdateXML() {
            StartCoroutine(UpdateXMLCoroutine());
        }
        private IEnumerator UpdateXMLCoroutine() {
            // The button stays non-interactable while the download runs.
            updateXMLButton.interactable = false;
            updateXMLText.text = "UPDATING...";
            print("starting download");

            WWW www = new WWW(url);
            // Yielding the WWW object suspends the coroutine until the request finishes, whether
            // or not it succeeds.
            yield return (www);

            print("download complete");

            if (www != null && www.error == null) {
                // Success is judged only by a null error, and only then does the label return to
                // its idle text.
                Collection.Factory.Upgrade();
                updateXMLText.text = "UPDATE XML";
            }
            yield return null;
        }

            

        public override void Refresh() {
            base.Refresh();
        }

        public void Hide() {
            (transform as RectTransform).anchoredPosition = Vector2.zero;
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }

        public void Show() {
            if (!gameObject.activeSelf) {
                // The object is activated before Refresh, so the refresh runs on an active object.
                gameObject.SetActive(true);
            }
            Refresh();
        }
    }
}
