/*
 * Bootstraps the game. Awake sets the language, configures autosave, shows the splash, sets the
 * audio volume and tip text, and chooses the complex shader or its texture-lookup fallback. Start
 * loads the Intro scene when there are no saves, and otherwise runs ContinueLoading.
 * ContinueLoading loads the game scene additively with activation held back. Update fills the
 * loading bar and releases activation after a few frames at the loading plateau. The static Show,
 * Hide and SetText act on the instance assigned at the end of Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class Loader : MonoBehaviour
    {
        /// <summary>
        /// Assigned as the last step of Awake. Show and Hide do nothing while it is null.
        /// </summary>
        private static Loader instance;

        [SerializeField]
        protected UnityEngine.Camera loadingCamera;

        [SerializeField]
        protected RectTransform loadingView;

        [SerializeField]
        protected Canvas canvasBack;

        [SerializeField]
        protected Canvas canvasFront;

        [SerializeField]
        protected Canvas canvasSplash;

        /// <summary>
        /// Name of the game scene. Start and ContinueLoading use it both to check whether the scene
        /// is already loaded and to load it additively.
        /// </summary>
        [SerializeField]
        protected string scene = string.Empty;

        [SerializeField]
        protected RectTransform loadingBarRectTransform;

        [SerializeField]
        private TextMeshProUGUI tipsText;

        [SerializeField]
        private Shader complexShader;

        [SerializeField]
        private Shader complexShaderTex;

        [SerializeField]
        private Material complexMaterial;

        [SerializeField]
        private Texture2D complexShaderLookup;

        [Header("Level")]
        public string levelName;

        [Header("Settings")]
        public bool useIntro = true;

        private AsyncOperation asyncOperation;

        public static Loader Instance { get { return instance; } }

        void Awake()
        {
            // The Mono reflection-serializer environment variable is set only for iPhone players,
            // before any localisation or save/load setup runs.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
            }
            
            Localization.Init("en");

            // Language fallback order is the stored preference, then the device locale, then
            // Localization.Default. For example, with no stored preference and an empty locale,
            // the default is used.
            var lang = PlayerPrefs.GetString("language", null);

            if (string.IsNullOrEmpty(lang))
            {
                lang = Localization.GetLocale();                
                Debug.Log("Locale language: " + lang);
            }

            if (string.IsNullOrEmpty(lang))
            {
                lang = Localization.Default;
            }

            Localization.SetLanguage(lang, false);

            Application.backgroundLoadingPriority = ThreadPriority.Normal;

            // save load config for auto save
            DriftwoodIsland.Data.SaveLoadConfig config = new DriftwoodIsland.Data.SaveLoadConfig();
            // Autosave keeps at most 5 files, prefixed with levelName, in the "autosave" folder.
            // This Init runs in Awake so that Start can read HasSaveGames.
            config.UseAutoSave = true;
            config.UseAutoDelete = true;
            config.KeepMax = 5;
            config.Prefix = levelName;
            config.Folder = "autosave";

            DriftwoodIsland.Data.Collection.SaveLoad.Init(config);            

            // Only the splash is visible at first. ContinueLoading and Show later switch to the
            // back and front canvases.
            canvasSplash.gameObject.SetActive(true);
            canvasBack.gameObject.SetActive(false);
            canvasFront.gameObject.SetActive(false);
            
            // A missing sound_toggle key defaults to 1 (sound on). Any stored value other than 1
            // mutes all audio.
            AudioListener.volume = PlayerPrefs.GetInt("sound_toggle", 1) == 1 ? 1f : 0f;
            // The integer overload of Random.Range excludes its upper bound, so the key is one of
            // 0xA0 through 0xB0, 17 possible tips.
            tipsText.text = Localization.Get(UnityEngine.Random.Range(0x000000A0, 0x000000B1));

            // color palette for complex shader
            var colors = new Vector4[]
            {
                new Vector4(0f, 0f, 0f, 0f),
                new Vector4(1f, 1f, 1f, 1f),
                new Vector4(242f / 255f, 231f / 255f, 205f / 255f, 1f),
                new Vector4(248f / 255f, 243f / 255f, 230f / 255f, 1f),
                new Vector4(197f / 255f, 119f / 255f, 70f / 255f, 1f),
                new Vector4(78f / 255f, 6f / 255f, 26f / 255f, 1f),
                new Vector4(26f / 255f, 84f / 255f, 89f / 255f, 1f),
                new Vector4(168f / 255f, 42f / 255f, 7f / 255f, 1f),
                new Vector4(69f / 255f, 0f / 255f, 0f / 255f, 1f),
                new Vector4(25f / 255f, 42f / 255f, 36f / 255f, 1f),
                new Vector4(248f / 255f, 243f / 255f, 230f / 255f, 1f),
                new Vector4(37f / 255f, 62f / 255f, 10f / 255f, 1f),
                new Vector4(62f / 255f, 2f / 255f, 22f / 255f, 1f),
                new Vector4(70f / 255f, 21f / 255f, 2f / 255f, 1f),
                new Vector4(0f, 31f / 255f, 50f / 255f, 1f),
                new Vector4(46f / 255f, 19f / 255f, 30f / 255f, 1f),
                new Vector4(20f / 255f, 12f / 255f, 28f / 255f, 1f),
                new Vector4(1f, 0.3602941f, 0.3602941f, 1f),
                new Vector4(81f / 255f, 185f / 255f, 234f / 255f, 1f),
                new Vector4(156f / 255f, 218f / 255f, 89f / 255f, 1f),
                new Vector4(254f / 255f, 219f / 255f, 72f / 255f, 1f),
                new Vector4(234f / 255f, 100f / 255f, 155f / 255f, 1f),
                new Vector4(138f / 255f, 34f / 255f, 8f / 255f, 1f),
                new Vector4(214f / 255f, 159f / 255f, 119f / 255f, 1f),
                new Vector4(114f / 255f, 43f / 255f, 67f / 255f, 1f),
                new Vector4(127f / 255f, 55f / 255f, 42f / 255f, 1f),
                new Vector4(254f / 255f, 197f / 255f, 68f / 255f, 1f),
                new Vector4(190f / 255f, 38f / 255f, 76f / 255f, 1f)
            };

            // Published as a global shader array, so any shader reading _ComplexColors sees this
            // palette regardless of the material.
            Shader.SetGlobalVectorArray("_ComplexColors", colors);

            Debug.Log(SystemInfo.graphicsDeviceID);
            Debug.Log(SystemInfo.graphicsDeviceName);
            Debug.Log(SystemInfo.graphicsDeviceType);  
            Debug.Log(SystemInfo.graphicsDeviceVendor);
            Debug.Log(SystemInfo.graphicsDeviceVendorID);
            Debug.Log(SystemInfo.graphicsDeviceVersion);

            // unsupported hardware
            bool unsupportedHardware = false;
            // Matches by device-name prefix and skips the check when the device name is null or
            // empty.
            if (!string.IsNullOrEmpty(SystemInfo.graphicsDeviceName))
            {
                unsupportedHardware |= SystemInfo.graphicsDeviceName.StartsWith("VideoCore IV");
                unsupportedHardware |= SystemInfo.graphicsDeviceName.StartsWith("GC1000 core");
            }            

            // complexMaterial is shared, so changing its shader here affects every renderer using
            // it. The fallback path uses complexShaderTex together with a lookup texture.
            if (!unsupportedHardware && complexShader.isSupported)
            {
                Debug.Log("Complex shader supported");
                complexMaterial.shader = complexShader;
                Shader.SetGlobalVectorArray("_ComplexColors", colors);
            }
            else
            {
                Debug.Log("Complex shader NOT supported");
                complexMaterial.shader = complexShaderTex;
                complexMaterial.SetTexture("_LookupTex", complexShaderLookup);
            }

            instance = this;
        }

        /// <summary>
        /// The Intro scene loads only when the game scene isn't already loaded, no save games exist
        /// and useIntro is set. After that load, Start only disables the loading camera and does
        /// not call ContinueLoading itself.
        /// </summary>
        private IEnumerator Start()
        {
            var gameScene = SceneManager.GetSceneByName(scene);
            bool showIntro = !DriftwoodIsland.Data.Collection.SaveLoad.HasSaveGames;

            if (!gameScene.isLoaded && showIntro && useIntro)
            {
                yield return SceneManager.LoadSceneAsync("Intro", LoadSceneMode.Additive);                
                this.loadingCamera.enabled = false;
            }
            else
            {
                // Started as a separate coroutine, so Start ends immediately instead of waiting
                // for the load.
                StartCoroutine(ContinueLoading());
                yield break;
            }
        }

        public IEnumerator ContinueLoading()
        {
            this.loadingCamera.enabled = true;
            this.loadingView.gameObject.SetActive(true);
            this.canvasFront.gameObject.SetActive(true);
            this.canvasBack.gameObject.SetActive(true);
            this.canvasSplash.gameObject.SetActive(false);
            // An anchorMax x of 0 collapses the loading bar to empty before loading begins.
            this.loadingBarRectTransform.anchorMax = new Vector2(0.0f, 1f);

            var gameScene = SceneManager.GetSceneByName(scene);
            if (!gameScene.isLoaded)
            {
                Loader.Show();
                // Resets the frame counter that Update uses to delay scene activation.
                delay = 0;
                asyncOperation = SceneManager.LoadSceneAsync(Loader.instance.scene, LoadSceneMode.Additive);
                // With activation disabled, Unity holds progress at 0.9 and isDone stays false
                // until Update allows activation.
                asyncOperation.allowSceneActivation = false;

                // This wait only ends after Update has set allowSceneActivation.
                yield return asyncOperation;
            }
            else
            {
                // The scene is already present, so the loading camera and view are simply hidden.
                Loader.Hide();
            }

            yield return null;
        }

        /// <summary>
        /// Counts the frames spent at the loading plateau.
        /// </summary>
        int delay;

        void Update()
        {
            if (asyncOperation != null)
            {
                if (!asyncOperation.isDone)
                {
                    // Activation is released on the sixth plateau frame, because the counter is
                    // incremented before the comparison (1, 2, … 6 > 5).
                    if (asyncOperation.progress >= 0.89f)
                    {
                        if ((delay += 1) > 5)
                        {
                            delay = 0;
                            asyncOperation.allowSceneActivation = true;
                        }
                    }
                    // The bar target is progress divided by 0.9, so the 0.9 plateau fills the bar
                    // completely, and progress 0.45 gives 0.5. MoveTowards limits each frame's
                    // step to 0.1.
                    this.loadingBarRectTransform.anchorMax = Vector2.MoveTowards(this.loadingBarRectTransform.anchorMax, new Vector2(Mathf.Clamp01(asyncOperation.progress / 0.9f), 1f), 0.1f);

                }
                else
                {
                    // Clearing the operation stops Update from touching the bar until the next
                    // load.
                    asyncOperation = null;
                }
            }
        }

        public static void SetText(string text)
        {
            instance.tipsText.text = text;
        }

        /// <summary>
        /// Resets the bar and shows the loading canvases. Unlike ContinueLoading, it leaves
        /// loadingView's active state unchanged.
        /// </summary>
        public static void Show()
        {
            if (instance != null)
            {
                instance.loadingBarRectTransform.anchorMax = new Vector2(0f, 1f);
                instance.loadingCamera.enabled = true;
                instance.canvasFront.gameObject.SetActive(true);
                instance.canvasBack.gameObject.SetActive(true);
                instance.canvasSplash.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns off the loading camera and loadingView but leaves the canvases as they were.
        /// </summary>
        public static void Hide()
        {
            if (instance != null)
            {
                instance.loadingCamera.enabled = false;
                instance.loadingView.gameObject.SetActive(false);
            }
        }
    }
}
