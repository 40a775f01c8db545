/*
 * Settings dialog with a sound toggle persisted in PlayerPrefs, localized toggle labels, an info
 * panel with the version and ids, and links for help, terms, privacy and issue reports. Awake
 * registers the static instance, hides the debug objects and reapplies the saved sound setting.
 * ShowDevTools reads that instance, so it works only after Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland {
    public class SettingsView : DialogView {
        [SerializeField]
        [Header("Debug")]
        public GameObject[] devObjects;
        [SerializeField]
        public bool devEnabled;
        [SerializeField]
        private ButtonToggle soundToggle;

        [SerializeField]
        private TextMeshProUGUI textInfo;

        private static SettingsView instance;
        protected override void Awake() {
            base.Awake();

            instance = this;

           // Dev tools are forced off on every start, whatever value the inspector holds.
           devEnabled = false;
           ShowDevTools(devEnabled);

            // A missing key defaults to 1, so sound starts on.
            int soundSetting = PlayerPrefs.GetInt("sound_toggle", 1);
            bool soundToggleBool = soundSetting == 1;
            soundToggle.isOn = soundToggleBool;

            // Applying the saved value also writes it back to PlayerPrefs.
            OnSoundToggle(soundToggleBool);
        }

        public static void ShowDevTools(bool toggle) {
            for (int groups = 0; groups < instance.devObjects.Length; groups++) {
                instance.devObjects[groups].SetActive(toggle);
            }
        }

        protected override void Start() {
            // Removing the handler first keeps a repeated Start from registering it twice.
            Localization.OnUpdate.RemoveListener(OnLanguageUpdate);
            Localization.OnUpdate.AddListener(OnLanguageUpdate);
            OnLanguageUpdate();
        }

        private void OnLanguageUpdate() {
            soundToggle.SetText(Localization.Get(101), Localization.Get(102));
        }
        protected override void OnBackButtonClick() {
            base.OnBackButtonClick();
        }

        public void OnSoundToggle(bool ON) {

            // Mutes through volume, while pausing the listener is left to OnApplicationPause.
            AudioListener.volume = ON ? 1 : 0;
            PlayerPrefs.SetInt("sound_toggle", ON ? 1 : 0);
            PlayerPrefs.Save();
        }

        public override void Show() {
            if (!Game.Instance.TutorialCanOpen("settings")) {
                return;
            }

            base.Show();
            
            // The info text is hidden on every opening and shown only by ShowInfo.
            textInfo.gameObject.SetActive(false);
        }

        public void ShowInfo () {
            // The margin tags indent each id in TextMeshPro rich text.
            textInfo.text = string.Format("Game version: {0}\nPlayer Id:\n<margin=20>{1}</margin>\nGame Id:\n<margin=20>{2}</margin>", Application.version, Game.Instance.userId, Game.Instance.PlayfabId);
            textInfo.gameObject.SetActive(true);
        }
        public void OnHelp() {
            KongregateConnection connection = SocialManager.GetConnection<KongregateConnection>();
            // Without a social connection, help does nothing.
            if (connection != null) {
                connection.OpenSupport();
            }
        }

        public void OnTermsOfService() {
            Application.OpenURL("http://www.studio.example/index.php/terms-of-use/");
        }

        public void OnPrivacyPolicy() {
            KongregateConnection connection = SocialManager.GetConnection<KongregateConnection>();
            if (connection != null) {
                connection.OpenPrivacy();
            }
            else{
                // When no social connection exists, a web page is opened instead.
                Application.OpenURL("https://www.kongregate.com/pages/privacy");
            }
        }

        private IEnumerator OnApplicationPause (bool pause) {
			AudioListener.pause = pause;
			yield return null;
        }

        public void OnReportIssue() {

            string storyNode = "N/A";
            try {
                // Any exception while reading the current story node leaves "N/A" in place.
                storyNode = StoryManager.instance.globalStoryReader.Current.Id;
            }
            catch { }
            
            string playerId = string.IsNullOrEmpty(Game.Instance.userId)? "N/A" : Game.Instance.userId;
            string destination = "support+settings@studio.example";
            // %0A is a URL-encoded line break for the mail body.
            string answer = string.Format("Debug Information%0APlayerId: {0}%0A", playerId);
			// When the cookbook tag is present it is appended with an underscore, so id "abc" and
			// tag "v2" give "abc_v2".
			string gameId = string.IsNullOrEmpty (Collection.GameData.CookBookVersion.Tag) ? Game.Instance.PlayfabId : string.Format ("{0}_{1}", Game.Instance.PlayfabId, Collection.GameData.CookBookVersion.Tag);
			answer += string.Format ("Game Id: {0}%0A", gameId);
            answer += string.Format("Game version: {0}%0A", Application.version);
            answer += string.Format("Current story: {0}%0A", storyNode);
            answer += string.Format("Client OS: {0}%0A", SystemInfo.operatingSystem);

            answer += "%0A%0APlease describe what went wrong. Thank you!";
            // Spaces become %20 only after the whole mailto string is built, so the subject is
            // encoded as well.
            Application.OpenURL(string.Format("mailto:{0}?subject=Tinker Island Issue Report&body={1}", destination, answer).Replace(" ", "%20"));
        }
    }
}
