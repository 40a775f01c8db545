/*
 * Checks for a newer translation file for the current language and installs it. A per-language
 * PlayerPrefs timestamp, in minutes since epochStart, limits checks to one per interval hours
 * (default 24). The coroutine waits 10 seconds and records the check time. It then posts the
 * current version and revision as JSON to apiUrl and reads back a response with a download url.
 * The file is saved as lang_<code>.bytes under temporaryCachePath and the language is reloaded.
 * isUpdating blocks overlapping runs from Start, resume, Localization.OnUpdate and CheckForUpdate.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : UnityEngine.EventSystems.UIBehaviour
{
    /// <summary>
    /// Serialized with JsonUtility into the "data" form field of the request.
    /// </summary>
    [Serializable]
    private class RequestData
    {
        public string command;
        public string language_code;
        public string version_data;
        public int revision;
    }

    /// <summary>
    /// error must be 0 and url non-empty for a download to follow.
    /// </summary>
    [Serializable]
    private class ResponseData
    {
        public int error;
        public string description;
        public string language_code;
        public string url;
        public string version_data;
        public int revision;
    }

    private static DateTime epochStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);

    [SerializeField]
    private bool enableUpdating;

    /// <summary>
    /// True from coroutine start until every exit path clears it.
    /// </summary>
    private bool isUpdating;
    [SerializeField]
    private string apiUrl = "http://localization.example/update.php";

    protected override void Start()
    {
        Localization.OnUpdate.AddListener(OnLocalizationUpdate);
        // Runs a check right away; the interval test decides whether any request is made.
        OnLocalizationUpdate();

    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            if (isUpdating)
                return;

            OnLocalizationUpdate();
        }
    }

    public void CheckForUpdate()
    {
        OnLocalizationUpdate();
    }

    private void OnLocalizationUpdate()
    {
        if (isUpdating)
            return;

        // Stored per language code, so switching language can trigger a check even when another
        // language was checked recently.
        int lastUpdate = PlayerPrefs.GetInt("last_language_update_check_" + Localization.currentCode, 0);

        double currentTime = (DateTime.UtcNow - epochStart).TotalMinutes;

        // Hours converted to minutes to match the timestamp units; 24 hours gives 1440, so a check
        // starts once more than 1440 minutes have passed.
        double updateInterval = TimeSpan.FromHours(PlayerPrefs.GetInt("localization_update_interval", 24)).TotalMinutes;

        if (currentTime - lastUpdate > updateInterval)
        {
            // Reached only when isUpdating is false, so no check is in progress when coroutines
            // are stopped.
            StopAllCoroutines();
            StartCoroutine(CheckForUpdatesEnumerator(10));
        }
    }

    IEnumerator CheckForUpdatesEnumerator(float DELAY)
    {
        isUpdating = true;

        yield return new UnityEngine.WaitForSeconds(DELAY);

        double now = (DateTime.UtcNow - epochStart).TotalMinutes;
        // Recorded before the request, so a failed request still counts as a check and waits a
        // full interval.
        PlayerPrefs.SetInt("last_language_update_check_" + Localization.currentCode, Mathf.RoundToInt((float) now));
        PlayerPrefs.Save();

        Log.green("Check for translation updates");

        // Captured now so the saved file is named for the language the check began with.
        string code = Localization.currentCode;

        RequestData rd = new RequestData() {command = "LOCALIZATION_UPDATE", language_code = code, version_data = Localization.versionData, revision = Localization.revision};

        WWWForm form = new WWWForm();

        try
        {
            form.AddField("data", JsonUtility.ToJson(rd));
        }
        catch (Exception ee)
        {
            Debug.LogException(ee);
            isUpdating = false;
            yield break;
        }

        WWW web = new WWW(apiUrl, form);
        yield return web;

        if (!string.IsNullOrEmpty(web.error))
        {
            Log.red("Error getting update: {0}", web.error);
            isUpdating = false;
            yield break;
        }

        Log.green("Translation update received");

        // Stays null if parsing throws, which ends the run below.
        ResponseData response = null;
        try
        {
            response = JsonUtility.FromJson<ResponseData>(web.text);
            Debug.Log(web.text);
            if (response.error != 0)
            {
                Log.blue("Error updating translations: {0}\n{1}", response.error, response.description);
                isUpdating = false;
                yield break;
            }

            if (string.IsNullOrEmpty(response.url))
            {
                Log.blue("Translation URL is null: {0}\n{1}", response.error, response.description);
                isUpdating = false;
                yield break;
            }
        }
        catch (Exception e)
        {
            Log.red("Error parsing resonse: {0}\n{1}", e.Message, e.StackTrace);
        }

        if (response == null)
        {
            isUpdating = false;
            yield break;
        }


        Log.green("Translation URL: {0}", response.url);


        WWW update = new WWW(response.url);
        yield return update;

        if (string.IsNullOrEmpty(update.error))
        {
            if (update.bytesDownloaded > 0)
            {
                // Written to the temporary cache path.
                string path = string.Format("{0}/lang_{1}.bytes", Application.temporaryCachePath, code);

                Debug.Log(path + "," + update.bytes);

                try
                {
                    File.WriteAllBytes(path, update.bytes);
                }
                catch (Exception ee)
                {
                    Debug.LogException(ee);
                }

                Log.green("Translation file updated: {0}", path);

                // Reloads the current language with the second argument true after the file is
                // written.
                Localization.SetLanguage(Localization.currentCode, true);
            }
            else
            {
                Debug.Log("Update file is empty :(");
            }
        }
        else
        {
            Log.red("Error download updated language: {0}", update.error);
        }

        isUpdating = false;
    }

    /// <summary>
    /// Unsubscribes and stops any running check so the coroutine does not outlive the component.
    /// </summary>
    protected override void OnDestroy()
    {
        Localization.OnUpdate.RemoveListener(OnLocalizationUpdate);
        StopAllCoroutines();
        base.OnDestroy();
    }
}
