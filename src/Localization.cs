/*
 * Holds the localized string tables and looks up text by integer key. Init loads the default
 * language once and creates the protobuf serializer that every later load uses. SetLanguage
 * validates a code, loads that table into texts, relocalizes loaded game data and raises OnUpdate.
 * Each load tries a cached file under the temporary cache path first, kept only if its DataVersion
 * matches the bundled English file, and then the bundled Resources asset.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;
using System.Linq;

using ui = UnityEngine.UI;

using System.IO;
using Localizations;
using ProtoBuf.Meta;

public static class Localization {
    public static string Default = "en";

    public static UnityEvent OnUpdate = new UnityEvent();

    private static string _currentCode = null;
    public static string currentCode { get { return _currentCode; } }

    /*
     * Language => id
     */
    public static Dictionary<string, int> languages = new Dictionary<string, int>() {
        {"en", 197},
        {"de", 198},
        {"es", 199},
        {"fr", 200},
        {"it", 201},
        {"pt", 202},
    };

    /*
     * Key => string
     */
    private static Localizations.LocalizationData texts;
    /// <summary>
    /// Loaded once by Init; while it is null, Get calls Init("en").
    /// </summary>
    private static Localizations.LocalizationData textsDefault;
    /// <summary>
    /// Prefers the selected table, then the default table, then 0; versionData follows the same
    /// order but ends with null.
    /// </summary>
    public static int revision
    {
        get
        {
            if (texts != null)
                return texts.Revision;

            if (textsDefault != null)
                return textsDefault.Revision;

            return 0;
        }
    }

    /// <summary>
    /// DataVersion of the bundled English file, set in Init. LoadLanguage discards cached files
    /// whose version differs from it.
    /// </summary>
    public static string currentVersion = null;
    public static string versionData
    {
        get
        {
            if (texts != null)
                return texts.DataVersion;

            if (textsDefault != null)
                return textsDefault.DataVersion;

            return null;
        }
    }

    private static LocalizationUpdateSerializer serializer;

    /// <summary>
    /// Returns null for system languages other than the six handled here; SetLanguage maps that
    /// null to Default through ValidateCode.
    /// </summary>
    public static string GetLocale() {
        string value = null;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                value = "en";
                break;
            case SystemLanguage.French:
                value = "fr";
                break;
            case SystemLanguage.Italian:
                value = "it";
                break;
            case SystemLanguage.German:
                value = "de";
                break;
            case SystemLanguage.Spanish:
                value = "es";
                break;
            case SystemLanguage.Portuguese:
                value = "pt";
                break;
        }
        return value;
    }

    public static void Init(string DEFAULT) {
        // Returns early once the default table exists, so later calls ignore their argument. If
        // loading fails, textsDefault stays null and the next Get retries.
        if (textsDefault != null) return;

        serializer = new LocalizationUpdateSerializer();
        // When protobuf cannot resolve a type name, the name is rebuilt from its first two
        // comma-separated parts (type and assembly) and resolved with Type.GetType.
        serializer.DynamicTypeFormatting += (object sender, TypeFormatEventArgs e) =>
        {
            if (e.Type == null)
            {
                string[] splits = e.FormattedName.Split(new[] { ", " }, System.StringSplitOptions.None);
                System.Type t = System.Type.GetType(splits[0] + ", " + splits[1]);
                e.Type = t;
            }
        };
        Default = DEFAULT;
        _currentCode = DEFAULT;

        // Must run after the serializer is created, because GetVersion deserializes with it. It
        // must also run before LoadLanguage, which compares cached files against this value.
        currentVersion = GetVersion();

        textsDefault = LoadLanguage(Default);
        if (textsDefault == null) return; //failed to load
    }

    public static string GetVersion()
    {
        string v = null;
        try
        {
            // Always reads the bundled English asset. Any exception, including a missing asset or
            // a null serializer, is caught and yields null.
            byte[] bytes = CLZF2.Decompress(Resources.Load<TextAsset>("localization/lang_en").bytes);
            if (bytes == null)
                return v;
            
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                v = ((LocalizationData)serializer.Deserialize(ms, null, typeof(Localizations.LocalizationData))).DataVersion;
            }
        }
        catch
        {
            v = null;
        }
        return v;
    }
    /*
     * load language, returns null if failed to load
     */
    public static Localizations.LocalizationData LoadLanguage(string CODE)
    {
        bool doUpdate = true;
        Localizations.LocalizationData data = null;

        // Cached updates are stored as lang_{code}.bytes in the temporary cache path.
        string path = string.Format("{0}/lang_{1}.bytes", Application.temporaryCachePath, CODE);

        //try to load an updated language file from disk first
        if (doUpdate)
        {
            try
            {
                byte[] bytes = null;
                if (File.Exists(path))
                {
                    bytes = File.ReadAllBytes(path);

                    if (bytes == null)
                    {
                        Debug.LogError("Cannot load updated Language: " + CODE + ". Deleting file...");
                        File.Delete(path);
                    }
                    else
                    {
                        Log.green("Loaded updated language file: " + path);
                        bytes = CLZF2.Decompress(bytes);

                        using (MemoryStream ms = new MemoryStream(bytes))
                        {
                            // A cached table is kept only if it has entries and its DataVersion
                            // equals currentVersion. Otherwise the file is deleted and loading
                            // falls through to the bundled asset.
                            data = serializer.Deserialize(ms, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;

                            //in case language file is incomplete or older
                            if (data.Entries == null || data.Entries.Count == 0 || data.DataVersion != currentVersion)
                            {
                                data = null;
                                Debug.LogWarning("Error: Updated language is empty/old. Deleting file...");
                                File.Delete(path);
                            }
                            else return data;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Error loading updated language: " + e.StackTrace);
                // Any read or parse error also deletes the cached file, so the same file is not
                // tried again.
                File.Delete(path);
            }
        }
        try
        {
            // A missing asset makes Resources.Load return null, so the .bytes access throws and
            // the general catch below returns null.
            byte[] bytes = CLZF2.Decompress(Resources.Load<TextAsset>(string.Format("localization/lang_{0}", CODE)).bytes);

            if (bytes == null)
            {
                Debug.LogError("Cannot load Language: " + CODE);
                return null;
            }

            using (MemoryStream ms = new MemoryStream(bytes))
            {
                data = serializer.Deserialize(ms, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;
                // A bundled table with no entries counts as a failed load.
                if (data.Entries == null || data.Entries.Count == 0)
                {
                    data = null;
                }
            }
        }
        catch (ProtoBuf.ProtoException e)
        { 
            Debug.LogException(e);
            data = null;
        }
        catch (EndOfStreamException e)
        {
            Debug.LogException(e);
            data = null;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            data = null;
        }
        return data;
    }

    private static string ValidateCode(string CODE)
    {
        // Maps null, empty or any code not in languages to Default; for example, "ja" becomes "en"
        // when Default is "en".
        string code = Default;
        List<string> languageCodes = languages.Keys.ToList();
        code = (!string.IsNullOrEmpty(CODE) && languageCodes.Contains(CODE)) ? CODE : code;
        return code;
    }

    /**
	 * language to change to
	 */
    public static void SetLanguage(string CODE, bool FORCE_RELOAD = false)
    {
        //skip if not forced reload
        if (!FORCE_RELOAD && _currentCode == CODE)
            return;

        // Validation comes after the early-return test, so an unsupported code that differs from
        // the current one still reloads the default language.
        CODE = ValidateCode(CODE);

        Debug.Log("loading language " + CODE);
        Localizations.LocalizationData data = LoadLanguage(CODE);
        // On failure, the previous table and code stay active and OnUpdate is not raised.
        if (data == null) return; //failed to load

        //else change the language!! ^__^
        texts = data;
        _currentCode = CODE;

        if(DriftwoodIsland.Data.Collection.IsGameDataLoaded)
        {
            // Reapplies translations to game data that is already loaded, and refreshes the
            // running game only once it is ready.
            DriftwoodIsland.Data.Collection.Factory.Localize(DriftwoodIsland.Data.Collection.GameData);
            //if a new language is selected while the game is running
            if(DriftwoodIsland.Game.IsReady)
            {
                DriftwoodIsland.Game.Instance.Refresh();
            }
        }
        OnUpdate.Invoke();
    }

    /**
	 * Returns the id in the appropriate language
	 */
    public static string Get(int KEY)
    {
        if (textsDefault == null) Init("en");

        //look in the language file and return a valid translation first...
        if (_currentCode != Default && texts.Entries.ContainsKey(KEY))
        {
            // An empty translation is not returned; lookup falls through to the default table.
            string ret = texts.Entries[KEY];
            if (!string.IsNullOrEmpty(ret)) return ret;
            //else carry on
        }
        //...fallback on the default language file and then hardcoded empty values
        if (!textsDefault.Entries.ContainsKey(KEY))
        {
            Debug.LogWarning("Missing translation for default language: " + Default + ", id: " + KEY + ". Returning N/A.");
            return "NA"; //empty value
        }
        return textsDefault.Entries[KEY];
    }
}

/// <summary>
/// texts is marked NonSerialized, so it is not saved with the asset, while keys and values are.
/// </summary>
[System.Serializable]
public class LocalizationDataOld : ScriptableObject
{

    [System.NonSerialized] public Dictionary<int, string> texts;

    public string version_data = string.Empty;

    public int revision;

    public string languageCode;
    public List<int> keys = new List<int>();
    public List<string> values = new List<string>();
}
