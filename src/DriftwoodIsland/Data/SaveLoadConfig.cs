/*
 * Manages where and how game saves, a checkpoint copy and cookbook files are stored on disk and
 * serialized. SaveLoadConfig holds the folder settings and resolves the base path lazily,
 * preferring an Android internal files directory and otherwise Unity's persistent data path.
 * SaveLoadUtil builds paths and reads the numeric index from "sg_N.pb" names. SaveLoad must
 * receive a config through Init before any path-based call; it then numbers new saves from the
 * highest index it has seen, trims old saves, and on load tries saves newest first, falling back
 * to the checkpoint. All serializer work goes through one DriftwoodIslandSerializer instance and
 * is done under a lock.
 */
namespace DriftwoodIsland.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Path settings shared with SaveLoad; Prefix and Folder go straight into Path.Combine, which
    /// throws on null, so they should be set before any save path is built.
    /// </summary>
    public class SaveLoadConfig
    {
        /// <summary>
        /// Captures Unity's persistent data path once at construction and leaves the default path
        /// unresolved, so the first DefaultPath read does the lookup.
        /// </summary>
        public SaveLoadConfig()
        {
            _persistantPath = Application.persistentDataPath;
            _defaultPath = null;
        }
        public const string LAST_GOOD_KNOWN_FOLDER_NAME = "last";
        public const string LAST_GOOD_KNOWN_FILE_NAME = "checkpoint.pb";
        public const string COOKBOOK_FOLDER_NAME = "cookbook";
        public const string COOKBOOK_FILE_NAME = "cookbook.pb";
        public const string COOKBOOK_VERSION_NAME = "version.pb";
        private string _folder;
        private string _prefix;
        private string _defaultPath;
        private string _persistantPath;
        private string _lastGoodSavePath;
        private string _lastGoodLoadPath;
        /// <summary>
        /// Upper bound used by auto-delete in SaveGame; because that loop runs while the count is
        /// at least this value, a value of 7 leaves at most 6 saves after a successful write.
        /// </summary>
        private int _keepMax = 7;
        private bool _useAutoSave = true;
        private bool _useAutoDelete = true;

        public int KeepMax { get { return this._keepMax; } set { this._keepMax = value; } }
        public bool UseAutoSave { get { return this._useAutoSave; } set { this._useAutoSave = value; } }
        public bool UseAutoDelete { get { return this._useAutoDelete; } set { this._useAutoDelete = value; } }
        public string Folder { get { return this._folder; } set { this._folder = value; } }
        public string Prefix { get { return this._prefix; } set { this._prefix = value; } }
        public string DefaultPath
        {
            get
            {
                // Resolution happens only while the stored value is null or empty; once resolved
                // or set to a non-empty string, later reads return it unchanged.
                if (string.IsNullOrEmpty(_defaultPath))
                {
                    // GetInternalPath receives the empty value, so it tries the Android files
                    // directory; off Android or on any failure it returns null and the persistent
                    // path is used instead.
                    _defaultPath = SaveLoadUtil.GetInternalPath(_defaultPath) ?? _persistantPath;
                    Debug.LogFormat("Default path: {0}",_defaultPath);
                }
                return _defaultPath;
            }
            set { this._defaultPath = value; }
        }
        public string PersistantPath { get { return this._persistantPath; } }
        /// <summary>
        /// Builds DefaultPath/Prefix/last/checkpoint.pb, which lies outside the Prefix/Folder save
        /// folder, so FindSaveGames never lists it.
        /// </summary>
        public string LastGoodSavePath
        {
            get
            {
                string destFolder = SaveLoadUtil.GetPath(DefaultPath, Prefix, LAST_GOOD_KNOWN_FOLDER_NAME);
                // Each read creates the "last" folder as a side effect so a later File.Copy into
                // it cannot fail for a missing directory.
                System.IO.Directory.CreateDirectory(destFolder);
                _lastGoodSavePath = SaveLoadUtil.GetPath(destFolder, LAST_GOOD_KNOWN_FILE_NAME);

                return _lastGoodSavePath;
            }
        }
        public string LastGoodLoadPath { get { return this._lastGoodLoadPath; } set { this._lastGoodLoadPath = value; } }
    }

    /// <summary>
    /// Stateless helpers for path building, save-name parsing and locating the Android internal
    /// storage folder.
    /// </summary>
    public static class SaveLoadUtil
    {
        /// <summary>
        /// Captures the digits between "sg_" and ".pb" at the end of a path, for example
        /// "/data/game/sg_12.pb" gives "12".
        /// </summary>
        private static System.Text.RegularExpressions.Regex saveGameRegex = new System.Text.RegularExpressions.Regex(@"^.+sg_(\d+)\.pb$", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Greedy leading part backtracks to the last directory separator, so "/a/b/sg_3.pb"
        /// captures "sg_3", the file name without its extension.
        /// </summary>
        private static System.Text.RegularExpressions.Regex nameRegex = new System.Text.RegularExpressions.Regex(string.Format(@"(?:^.+)(?:[\{0}])(.+)(?:.pb$)", System.IO.Path.DirectorySeparatorChar));

        /// <summary>
        /// Returns 0 when the path does not match, so files with other names sort after every
        /// numbered save.
        /// </summary>
        public static int GetIndexFromPath(string path)
        {
            var match = saveGameRegex.Match(path);
            int i = 0;
            // Group 0 holds the whole path, which fails to parse and sets i to 0; group 1 then
            // parses the digits, so the last group decides the result.
            foreach (var g in match.Groups)
            {
                int.TryParse(g.ToString(), out i);
            }
            return i;
        }
        /// <summary>
        /// Returns null when no separator is present in the path.
        /// </summary>
        public static string GetNameFromPath(string path)
        {
            var match = nameRegex.Match(path);
            return match.Success ? match.Groups[1].ToString() : null;
        }

        /// <summary>
        /// Expects at least one element; a single element is returned as it is, and a later rooted
        /// element makes Path.Combine drop everything before it.
        /// </summary>
        public static string GetPath(params string[] paths)
        {
            string s = paths[0];
            for (int i = 1; i < paths.Length; i++)
            {
                s = System.IO.Path.Combine(s, paths[i]);
            }
            return s;
        }

        /// <summary>
        /// A non-empty argument is returned unchanged; only an empty or null one triggers the
        /// Android lookup.
        /// </summary>
        public static string GetInternalPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            // Asks the current Unity activity for getFilesDir() through JNI and reads its absolute
            // path; any exception, such as on platforms without Android JNI, is swallowed and the
            // path stays empty.
            try
            {
                IntPtr contextClass = UnityEngine.AndroidJNI.FindClass("android/content/ContextWrapper");
                IntPtr method_getFilesDir = AndroidJNIHelper.GetMethodID(contextClass, "getFilesDir", "()Ljava/io/File;");

                using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        IntPtr file = AndroidJNI.CallObjectMethod(currentActivity.GetRawObject(),
                                    method_getFilesDir, new jvalue[0]);
                        IntPtr fileClass = AndroidJNI.FindClass("java/io/File");
                        IntPtr getAbsolutePath = AndroidJNIHelper.GetMethodID(fileClass, "getAbsolutePath", "()Ljava/lang/String;");
                        path = AndroidJNI.CallStringMethod(file, getAbsolutePath, new jvalue[0]);
                        if(path != null)
                        Debug.Log("Got internal path: " + path);
                    }
                    
                }
            }
            catch { }
            // Normalizes an empty result to null so the caller's ?? fallback to the persistent
            // path applies.
            if (string.IsNullOrEmpty(path))
            {
                path = null;
            }
            
            return path;
        }
    }

    /// <summary>
    /// Entry point for saving and loading; call Init with a config before using any member that
    /// reads paths.
    /// </summary>
    public class SaveLoad
    {
        private static readonly object serializerLock = new object();
        private const int COMPRESSION_COUNT = 2;
        private SaveLoadConfig _config;
        private DriftwoodIslandSerializer _serializer;

        public string internalPath = string.Empty;
        public string persistantPath = string.Empty;

        public SaveLoad()
        {
            _serializer = new DriftwoodIslandSerializer();
            _serializer.DynamicTypeFormatting += DynamicTypeHandler;
        }

        /// <summary>
        /// Highest save index known so far; starts at -1 so the first unnamed save with nothing on
        /// disk becomes sg_0.pb.
        /// </summary>
        int increment = -1;

        public int Increment { get { return this.increment; } }
        public SaveLoadConfig Config { get { return this._config; } }

        /// <summary>
        /// Returns the shared serializer instance; the methods below serialize access by locking
        /// this same instance.
        /// </summary>
        public DriftwoodIslandSerializer Serializer
        {
            get
            {
                lock (SaveLoad.serializerLock)
                {
                    return _serializer;
                }
            }
        }

        /// <summary>
        /// When the serializer cannot resolve a stored type name, keeps only the first two
        /// comma-separated parts, type and assembly, and resolves that, so "Ns.Type, Asm,
        /// Version=…" becomes "Ns.Type, Asm".
        /// </summary>
        public void DynamicTypeHandler(object sender, ProtoBuf.Meta.TypeFormatEventArgs args)
        {
            //dynamic remote type
            if (args.Type == null)
            {
                var dynamicType = new string[] { ", " };
                var res = args.FormattedName.Split(dynamicType, System.StringSplitOptions.None);
                Type t = Type.GetType(res[0] + ", " + res[1]);
                args.Type = t;
            }
        }

        /// <summary>
        /// Must run before any path-based member, since they all dereference the config.
        /// </summary>
        public void Init(SaveLoadConfig config)
        {
            this._config = config;
        }

        /// <summary>
        /// Scans the save folders on every read and, through FindSaveGames, also raises Increment.
        /// </summary>
        public bool HasSaveGames { get { return this.FindSaveGames.Count > 0; } }
        public bool HasCookBook { get { return System.IO.File.Exists(SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_FILE_NAME)); } }
        public bool HasCookBookVersion { get { return System.IO.File.Exists(SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_VERSION_NAME)); } }

        /// <summary>
        /// A null or empty name advances the counter and produces the next numbered file, for
        /// example sg_5.pb after a scan found sg_4.pb.
        /// </summary>
        public string GetSaveGamePath(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                increment++;
                name = string.Format("sg_{0}.pb", increment);
            }
            return SaveLoadUtil.GetPath(_config.DefaultPath, _config.Prefix, _config.Folder, name);
        }

        /// <summary>
        /// Sorted list by increment in the name of the save game (sg_#.pb).
        /// Higher number is newer.
        /// </summary>
        public List<string> FindSaveGames
        {
            get
            {
                string defaultPath = _config.DefaultPath;
                string persistantPath = _config.PersistantPath;

                List<string> fileList = new List<string>();
                string fullPath = null;

                // The default folder is scanned separately only when it differs from the
                // persistent one, so the same files are not listed twice.
                if (!string.IsNullOrEmpty(defaultPath) && defaultPath != persistantPath)
                {
                    fullPath = SaveLoadUtil.GetPath(defaultPath, _config.Prefix, _config.Folder);
                    if (System.IO.Directory.Exists(fullPath))
                    {
                        fileList.AddRange(new List<string>(System.IO.Directory.GetFiles(fullPath, "*.pb", System.IO.SearchOption.TopDirectoryOnly)));
                    }
                }

                // The persistent folder is always scanned, so saves left there after the default
                // path moved to Android internal storage are still found.
                fullPath = SaveLoadUtil.GetPath(persistantPath, _config.Prefix, _config.Folder);
                if (System.IO.Directory.Exists(fullPath))
                {
                    fileList.AddRange(new List<string>(System.IO.Directory.GetFiles(fullPath, "*.pb", System.IO.SearchOption.TopDirectoryOnly)));
                }

               

                if (fileList.Count > 0)
                {                    
                    // The key selector also raises increment to the highest index seen, so
                    // GetSaveGamePath continues after the newest file.
                    fileList = fileList.OrderByDescending(x => {
                        int i = SaveLoadUtil.GetIndexFromPath(x);
                        if (increment<i)
                        {
                            increment = i; 
                        }
                        // Files sharing an index, such as several unnumbered files at 0, are
                        // ordered newest write time first.
                        return i; 
                    }).ThenByDescending(System.IO.File.GetLastWriteTimeUtc).ToList();
                    // A sort of one file reads no key, so the newest index raises increment here too.
                    increment = Math.Max(increment, SaveLoadUtil.GetIndexFromPath(fileList[0]));
                }

                return fileList;
            }
        }

        /// <summary>
        /// Copies the file that last loaded successfully to the checkpoint, so a known-readable
        /// save survives even if newer writes go wrong.
        /// </summary>
        public void SaveLastGoodKnown()
        {
            if (string.IsNullOrEmpty(_config.LastGoodLoadPath))
            {
                return;
            }
            // Skips the copy when the last load already came from the checkpoint, which would copy
            // a file onto itself.
            if (_config.LastGoodLoadPath == _config.LastGoodSavePath)
            {
                return;
            }
            if (!System.IO.File.Exists(_config.LastGoodLoadPath))
            {
                return;
            }
            System.IO.File.Copy(_config.LastGoodLoadPath, _config.LastGoodSavePath, true);
        }

        /// <summary>
        /// Writes raw save bytes as a new numbered file or under the given name, then verifies and
        /// trims older saves.
        /// </summary>
        public void SaveGame(byte[] byteData, string name = null)
        {
            // Runs before the empty-data check, so the checkpoint is refreshed even when nothing
            // is written.
            SaveLastGoodKnown();
            if (byteData == null || byteData.Length == 0)
            {
                return;
            }

            // The target folder is created first because File.WriteAllBytes does not create
            // directories.
            string folder = SaveLoadUtil.GetPath(_config.DefaultPath, _config.Prefix, _config.Folder);
            System.IO.Directory.CreateDirectory(folder);

            string filePath = GetSaveGamePath(name);
            try
            {
                System.IO.File.WriteAllBytes(filePath, byteData);
            }
            catch (System.Exception ex)
            {
                Fabric.Crashlytics.Crashlytics.RecordCustomException("SaveLoad.SaveGame(byte[]) Save File Error", ex.Message, ex.StackTrace);
                return;
            }

            if (System.IO.File.Exists(filePath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                // Only the written size is compared; on a mismatch the new file is deleted and
                // older saves are kept.
                if (byteData.Length > 0 && fi.Length == byteData.Length)
                {
                    // Each pass rescans the disk and deletes the last entry, the lowest index or,
                    // among ties, the oldest write.
                    while (_config.UseAutoDelete && FindSaveGames.Count >= _config.KeepMax)
                    {
                        System.IO.File.Delete(FindSaveGames.Last());
                    }
                }
                else
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("compare byte[] arrays", "Content of a last saved game is different", string.Empty);
                    System.IO.File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Serializes and writes the game data and returns the bytes, or null when serialization
        /// throws; write failures inside the byte overload are only reported, so non-null bytes do
        /// not prove the file was kept.
        /// </summary>
        public byte[] SaveGame(GameData gameData, string name = null)
        {
            byte[] bytes = null;            
            try
            {
                bytes = GameDataToByteArray(gameData);
                if (bytes != null)
                {
                    SaveGame(bytes, name);
                }
            }
            catch (Exception e)
            {
                Fabric.Crashlytics.Crashlytics.RecordCustomException("SaveLoad.SaveGame(GameData)", e.Message, e.StackTrace);
                bytes = null;
            }

            return bytes;
        }

        /// <summary>
        /// Writes the cookbook to DefaultPath/cookbook/cookbook.pb, replacing any existing file.
        /// </summary>
        public void SaveCookBook(CookBook data)
        {
            string folder = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME);
            System.IO.Directory.CreateDirectory(folder);

            string uri = SaveLoadUtil.GetPath(folder, SaveLoadConfig.COOKBOOK_FILE_NAME);
            Save(data, uri);
        }

        public void SaveCookBookVersion(CookBookVersion data)
        {
            string folder = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME);
            System.IO.Directory.CreateDirectory(folder);

            string uri = SaveLoadUtil.GetPath(folder, SaveLoadConfig.COOKBOOK_VERSION_NAME);
            Save(data, uri);
        }

        public CookBook DeserializeCookBook(byte[] bytes)
        {
            return FromByteArray<CookBook>(bytes);
        }

        public CookBookVersion DeserializeCookBookVersion(byte[] bytes)
        {
            return FromByteArray<CookBookVersion>(bytes);
        }

        /// <summary>
        /// Works on a deep clone so whatever BeforeSerialize changes affects only the copy, not the
        /// live game data; returns null when cloning fails.
        /// </summary>
        public byte[] GameDataToByteArray(GameData gameData)
        {
            GameData data = DeepClone(gameData);
            if (data == null)
            {
                return null;
            }

            Collection.Factory.BeforeSerialize(data);

            return ToByteArray(data);
        }

        /// <summary>
        /// Treats a result with null or empty Objects as unusable and returns null, the same as a
        /// failed deserialize.
        /// </summary>
        public GameData GameDataFromByteArray(byte[] byteArray)
        {
            GameData data = FromByteArray<GameData>(byteArray);
            if (data == null)
            {
                return null;
            }
            if (data.Objects == null)
            {
                return null;
            }
            if (data.Objects.Count == 0)
            {
                return null;
            }
            return data;
        }

        /// <summary>
        /// Reads one save file; a missing file, a parse error or a failed content check is reported
        /// and gives null instead of an exception.
        /// </summary>
        public GameData LoadGame(string path)
        {
            GameData data = null; FileStream stream = null;
            // The lock keeps this load from sharing the serializer with a concurrent save or
            // clone.
            lock (_serializer)
            {
                try
                {
                    stream = File.OpenRead(path);

                    data = (DriftwoodIsland.Data.GameData)_serializer.Deserialize(stream, null, typeof(GameData));
                    if (data.Objects == null)
                    {
                        Fabric.Crashlytics.Crashlytics.RecordCustomException("Load game", "data.Objects == null", string.Empty);
                        data = null;
                    }
                    if (data.Objects.Count == 0)
                    {
                        Fabric.Crashlytics.Crashlytics.RecordCustomException("Load game", "data.Object.Count == 0", string.Empty);
                        data = null;
                    }
                    if (data.Wants == null && data.Triggers == null && data.WantAmounts == null && data.WantAmounts.Count == 0)
                    {
                        Fabric.Crashlytics.Crashlytics.RecordCustomException("Load game", "no wants are available", string.Empty);
                        data = null;
                    }
                }
                catch (System.Exception ex)
                {                    
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("Load game exception", ex.Message, ex.StackTrace);
                    Debug.LogException(ex);
                    data = null;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Tries saves newest first and the checkpoint last, stopping at the first that loads; the
        /// path that worked becomes LastGoodLoadPath for the next SaveLastGoodKnown.
        /// </summary>
        public GameData LoadGame()
        {
            GameData data = null;
            List<String> skips = FindSaveGames;
            // The checkpoint is added as the final fallback after all numbered saves.
            skips.Add(_config.LastGoodSavePath);
            if (skips.Count == 0)
            {
                return null;
            }

            while (skips.Count > 0)
            {
                string path = skips.First();
                data = LoadGame(path);
                // The failed or tried path is removed so the loop ends after every candidate when
                // none loads.
                skips.RemoveAt(0);

                if (data != null)
                {
                    _config.LastGoodLoadPath = path;
                    break;
                }
            }

            
            return data;
        }

        public CookBook LoadCookBook()
        {
            string path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_FILE_NAME);
            return Load<CookBook>(path);
        }

        /// <summary>
        /// Returns null when the version file is missing or cannot be read.
        /// </summary>
        public CookBookVersion LoadCookBookVersion()
        {
            string path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_VERSION_NAME);

            CookBookVersion data = null;
            try
            {
                data = Load<CookBookVersion>(path);
            }
            catch
            {
                data = null;
            }
            return data;
        }

        /// <summary>
        /// Convert a byte[] to a string
        /// </summary>
        /// <param name="data">Byte array to convert to string</param>
        public string Encode(byte[] data)
        {
            // Compresses with zlib at best compression, then turns the bytes into Ascii85 text.
            using (var _stream = new System.IO.MemoryStream())
            {
                // The last argument leaves the memory stream open, so its contents can still be
                // read after the compressor is closed.
                using (var comp = new Ionic.Zlib.ZlibStream(_stream, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.BestCompression, true))
                {
                    comp.Write(data, 0, data.Length);
                    comp.Flush();
                    // Closing the compressor writes the final zlib block; reading the memory
                    // stream before this would give a truncated result.
                    comp.Close();
                }
                var a85e = Ascii85.Encode(_stream.ToArray());
                _stream.Close();

                return a85e;
            }
        }

        /// <summary>
        /// Convert string into a byte[]
        /// </summary>
        public byte[] Decode(string compressedString)
        {
            // Reverses Encode: Ascii85 text back to compressed bytes, then zlib inflation.
            var compressedBytes = Ascii85.Decode(compressedString);

            using (var inStream = new System.IO.MemoryStream())
            {
                // A decompressing ZlibStream in write mode writes the inflated bytes into
                // inStream, which is why the compressed data is written rather than read.
                using (var cs = new Ionic.Zlib.ZlibStream(inStream, Ionic.Zlib.CompressionMode.Decompress, true))
                {

                    cs.Write(compressedBytes, 0, compressedBytes.Length);
                    cs.Flush();
                    cs.Close();
                }

                compressedBytes = inStream.ToArray();
                inStream.Close();
            }

            return compressedBytes;
        }

        /// <summary>
        /// Returns null for a null object or when serialization throws; the error is reported and
        /// logged.
        /// </summary>
        public byte[] ToByteArray<T>(T obj) where T : class
        {
            if (obj == null)
                return null;
            byte[] data = null;
            MemoryStream stream = new MemoryStream();
            lock (_serializer)
            {
                try
                {
                    _serializer.Serialize(stream, obj);
                    data = stream.ToArray();
                }
                catch (System.Exception ex)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("SaveLoad", ex.Message, ex.StackTrace);
                    Debug.LogException(ex);
                    data = null;
                }
                finally
                {
                    stream.Close();
                }
            }

            return data;
        }
        /// <summary>
        /// When a stream is passed, data is ignored and that stream is read from its current
        /// position; the stream is always closed afterwards, so the caller must not reuse it.
        /// </summary>
        public T FromByteArray<T>(byte[] data, Stream stream = null) where T : class
        {
            T res = (T)((object)null);
            lock (_serializer)
            {
                if (stream == null)
                {
                    stream = new MemoryStream(data);
                    stream.Seek(0, SeekOrigin.Begin);
                }
                try
                {
                    // The as cast also yields null when the deserialized object is not of type T.
                    res = _serializer.Deserialize(stream, null, typeof(T)) as T;
                }
                catch (System.Exception ex)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("SaveLoad", ex.Message, ex.StackTrace);
                    Debug.LogException(ex);
                    res = (T)((object)null);
                }
                finally
                {
                    stream.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Creates the parent folder, then overwrites the file; serialization errors are reported
        /// and logged, not rethrown.
        /// </summary>
        public void Save<T>(T obj, string path) where T : class
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            FileStream stream = null;
            lock (_serializer)
            {
                try
                {
                    stream = System.IO.File.Create(path);
                    _serializer.Serialize(stream, obj);
                }
                catch (System.Exception ex)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("Save exception", ex.Message, ex.StackTrace);
                    Debug.LogException(ex);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the object through the serializer, so only serializer-known members carry over;
        /// returns null on failure.
        /// </summary>
        public T DeepClone<T>(T obj) where T : class
        {
            T copy = (T)((object)null);
            lock (_serializer)
            {
                try
                {
                    copy = _serializer.DeepClone(obj) as T;
                }
                catch (System.Exception ex)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("DeepClone exception", ex.Message, ex.StackTrace);
                    copy = (T)((object)null);
                }
            }
            return copy;
        }

        /// <summary>
        /// Reads and deserializes a whole file; any failure, including a missing file, gives null.
        /// </summary>
        public T Load<T>(string path) where T : class
        {
            T data = (T)((object)null);
            FileStream stream = null;
            lock (_serializer)
            {
                try
                {
                    stream = File.OpenRead(path);
                    data = (T)((object)_serializer.Deserialize(stream, null, typeof(T)));
                }
                catch (System.Exception ex)
                {
                    data = (T)((object)null);
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("Load exception", ex.Message, ex.StackTrace);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Deletes every save that FindSaveGames lists in both folders, leaving the checkpoint and
        /// cookbook files.
        /// </summary>
        public void RemoveAll()
        {
            var files = FindSaveGames;
            foreach (var file in files)
            {
                System.IO.File.Delete(file);
            }
        }

        /// <summary>
        /// Removes both cookbook files, each only if present.
        /// </summary>
        public void DeleteCookbook()
        {
            string path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_FILE_NAME);
            string path2 = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_VERSION_NAME);

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            if (System.IO.File.Exists(path2))
            {
                System.IO.File.Delete(path2);
            }
        }

        public void DeleteGame(string path)
        {
            System.IO.File.Delete(path);
        }

        /// <summary>
        /// Moves the file to its new name in the save folder; a null or empty name assigns the next
        /// numbered name, and File.Move throws if the target already exists.
        /// </summary>
        public void RenameGame(string path, string name)
        {
            System.IO.File.Move(path, GetSaveGamePath(name));
        }
    }
}
