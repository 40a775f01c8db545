/*
 * Keeps a running story log as a list of LogbookData entries and shows its newest part as pooled
 * chat-style items inside a dialog that slides in from the right. Story code adds entries through
 * AddLogStart, AddLog and AddInteraction. UpdateLog then spawns items only for entries newer than
 * the last one on screen, drops the oldest items beyond elementsPerPage, stacks everything upward
 * from the bottom and scrolls down. Each entry and its item point at each other through viewItem
 * and data, and RemoveChoice relies on that link. Save writes the newest entries with
 * BinaryFormatter when the dialog finishes hiding, and Load restores them so their items appear
 * without animation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using DG.Tweening;
using PathologicalGames;

namespace DriftwoodIsland
{
    /// <summary>
    /// One log entry. Only the fields written in GetObjectData survive a save. The location is
    /// stored as its id and looked up again on load, while choices, owner, type and the view link
    /// exist only at runtime.
    /// </summary>
    [Serializable]
    public class LogbookData : ISerializable
    {
        public string uid;
        public string imageId;
        public string personId;
        public string animationId;
        public string text = null;
        public bool isPlayer = false;
        public bool isSeparator = false;

        /// <summary>
        /// GetObjectData does not write this field. The deserializing constructor sets it, which
        /// makes LogbookViewItem.Init show restored entries at once instead of animating them.
        /// </summary>
        public bool loadedFromSave = false;

        public bool isSubBlock = false;

        /// <summary>
        /// Link to the item currently showing this entry. LogbookViewItem.SetData sets it and
        /// Destroy clears it, so it is null once the entry's item has been trimmed away.
        /// </summary>
        [NonSerialized] public LogbookViewItem viewItem;
        [NonSerialized] public DriftwoodIsland.Data.Location location;
        /// <summary>
        /// When non-null, UpdateLog renders the entry as a LogbookViewItemChoice whatever its other
        /// fields hold.
        /// </summary>
        [NonSerialized] public List<StoryChoice> choices = null;

        [NonSerialized] public DriftwoodIsland.Data.Location owner;
        [NonSerialized] public StoryInteractionType type;

        public LogbookData() { }
        /// <summary>
        /// If any required key is missing or has the wrong type, the outer catch logs it. The
        /// remaining fields keep their defaults and loadedFromSave stays false, so such an entry
        /// animates in like a new one.
        /// </summary>
        public LogbookData(SerializationInfo info, StreamingContext ctxt) {
            try {
                uid = info.GetString("uid");
                imageId = info.GetString("imageId");
                personId = info.GetString("personId");
                animationId = info.GetString("animationId");
                text = info.GetString("text");
                isPlayer = info.GetBoolean("isPlayer");
                isSeparator = info.GetBoolean("isSeparator");
                // Saves written without isSubBlock still load, and the missing key just means
                // false.
                try {
                    isSubBlock = info.GetBoolean("isSubBlock");
                }
                catch {
                    isSubBlock = false;
                }
                var strLoc = info.GetString("locationId");
                // A null id, or one that Data.Collection does not map to a Location, gives a null
                // location.
                location = strLoc != null ? Data.Collection.GetObject(strLoc) as DriftwoodIsland.Data.Location : null;
                loadedFromSave = true;
            }
            catch (Exception e) {
                Fabric.Crashlytics.Crashlytics.Log("Error deserializing Logbookdata: " + e.StackTrace);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
            info.AddValue("uid", uid);
            info.AddValue("imageId", imageId);
            info.AddValue("personId", personId);
            info.AddValue("animationId", animationId);
            info.AddValue("text", text);
            info.AddValue("isPlayer", isPlayer);
            info.AddValue("isSubBlock", isSubBlock);
            info.AddValue("isSeparator", isSeparator);
            info.AddValue("locationId", location != null ? location.Id : null);
        }
    }

    public class LogbookView : DialogView
    {
        /// <summary>
        /// Set in Awake, so the last LogbookView to wake is the one reachable here.
        /// </summary>
        public static LogbookView instance;
        [Header(@"References")]
        [SerializeField] RectTransform rootView;
        [SerializeField] ScrollRectChat scrollRect;
        [SerializeField] public Texture2D textureMap;
        [SerializeField] public RawImage textureMapReference;

        [Header(@"Settings")]
        [SerializeField] int elementsPerPage = 30;

        /// <summary>
        /// Holds every entry added this session plus those restored by Load, oldest first. Nothing
        /// here trims it in memory; only the save and the spawned items are capped at
        /// elementsPerPage.
        /// </summary>
        List<LogbookData> history = new List<LogbookData>();
        /// <summary>
        /// Spawned items, oldest first, matching a contiguous tail of history.
        /// </summary>
        LinkedList<LogbookViewItem> items = new LinkedList<LogbookViewItem>();

        /// <summary>
        /// The bottom row for leaving the log. While it exists, back navigation and the back button
        /// can close the dialog.
        /// </summary>
        LogbookViewItemClose closeItem = null;

        /// <summary>
        /// The open choice entry that AddInteraction keeps adding to until RemoveChoice ends it.
        /// </summary>
        LogbookData choiceData = null;

        string saveFile;

        /// <summary>
        /// Set when the dialog opens from closed, so the next UpdateLog jumps straight to the
        /// bottom instead of animating the scroll.
        /// </summary>
        bool moveToBottom;

        protected override void Awake() {
            base.Awake();

            saveFile = Application.persistentDataPath + @"/Logbook.save";

            instance = this;

            // With zero size, anchors from (1,0) to (2,1) place the panel one full parent width to
            // the right, off screen. Show slides them to (0,0)-(1,1).
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.anchorMax = new Vector2(2f, 1f);
            rectTransform.anchorMin = new Vector2(1f, 0f);
        }

        protected override void OnNavigation(GameObject view) {
            if(view == gameObject) {
                if(closeItem != null) {
                    base.OnNavigation(view);
                }
                else {
                    // While no close row is shown, navigation aimed at this view is refused.
                    Game.Navigation.Blocked();
                }
            }
        }
        protected override void OnBackButtonClick() {
            if(closeItem != null) {
                base.OnBackButtonClick();
            }
        }
        /// <summary>
        /// Left empty so tapping the shade never closes the log.
        /// </summary>
        protected override void OnShadeClick() {

        }
        public override void Show() {
            if(state == DialogState.OPENED || state == DialogState.OPENING) {
                return;
            }
            // Reversing a hide starts at once, while opening from rest waits 2.2 seconds before
            // the shade and slide begin.
            float DELAY = state == DialogState.CLOSING ? 0f : .2f + 2f;
            textureMap = textureMapReference.texture as Texture2D;
            gameObject.SetActive(true);
            // Only a fully closed dialog rebuilds the log and registers with navigation here. A
            // dialog caught while closing is already registered and populated.
            if(state == DialogState.CLOSED) {
                moveToBottom = true;
                UpdateLog();
                Game.Navigation.Add(gameObject);
            }
            else {
                OnShowStart();
            }
            state = DialogState.OPENING;
            dialogCanvas.UpdateVisibility();
            dialogCanvas.ShadeShow(DELAY);

            float TIME = .5f;
            // Stops any running slide without completing it, so the new tweens start from the
            // current anchors.
            rectTransform.DOKill(false);
            rectTransform.DOAnchorMax(Vector2.one, TIME).SetDelay(DELAY);
            rectTransform.DOAnchorMin(Vector2.zero, TIME).SetDelay(DELAY).OnComplete(OnShowEnd);
        }
        protected override void OnShowStart() {
        }
        protected override void OnShowEnd() {
            base.OnShowEnd();
            // Runs again now that the state is OPENED, which is the only state in which UpdateLog
            // adds the close row.
            UpdateLog();
        }
        public void Interupt() {
            Hide();
        }
        public override void Hide() {
            if(state == DialogState.CLOSED || state == DialogState.CLOSING) {
                return;
            }
            // Hiding during the opening slide reverses immediately; otherwise it waits half a
            // second.
            float DELAY = state == DialogState.OPENING ? 0f : .5f;
            OnHideStart();
            float TIME = .5f;

            rectTransform.DOKill(false);
            rectTransform.DOAnchorMax(new Vector2(2f, 1), TIME).SetDelay(DELAY);
            rectTransform.DOAnchorMin(new Vector2(1, 0f), TIME).SetDelay(DELAY).OnComplete(OnHideEnd);
        }
        protected override void OnHideEnd() {
            base.OnHideEnd();
            if(closeItem != null) {
                closeItem.Destroy();
                PoolManager.Pools["views"].Despawn(closeItem.transform);
                closeItem = null;
            }
            Save();
        }
        
        /// <summary>
        /// A separator entry has no text, animation or choices, which is how UpdateLog recognises
        /// it.
        /// </summary>
        public void AddLogStart() {
            history.Add(new LogbookData() {
                isSeparator = true
            });
        }

        /// <summary>
        /// Turns a story block into at most one entry. Animation takes precedence over text, and
        /// text over a bare image or person; a block with none of these adds nothing.
        /// </summary>
        public void AddLog(StoryBlock BLOCK, bool PLAYER, DriftwoodIsland.Data.Location LOCATION = null) {
            if(BLOCK.hasAnimation) {
                history.Add(new LogbookData() {
                    text = BLOCK.hasText ? DisplayUtil.ReplaceWithIcons(BLOCK.text) : null, 
                    animationId = BLOCK.id,
                    location = LOCATION
                });
            }
            else if(BLOCK.hasText) {
                history.Add(new LogbookData() {
                    text = DisplayUtil.ReplaceWithIcons(BLOCK.text), 
                    imageId = BLOCK.hasImage ? BLOCK.id : null, 
                    personId = BLOCK.hasPerson ? BLOCK.id : null, 
                    isPlayer = PLAYER,
                    location = LOCATION
                });
            }
            else if(BLOCK.hasImage || BLOCK.hasPerson) {
                // Empty text rather than null keeps an image-only or person-only entry from being
                // drawn as a separator by UpdateLog.
                history.Add(new LogbookData() {
                    text = string.Empty, 
                    imageId = BLOCK.hasImage ? BLOCK.id : null, 
                    personId = BLOCK.hasPerson ? BLOCK.id : null, 
                    isPlayer = PLAYER,
                    location = LOCATION
                });
            }
        }

        /// <summary>
        /// Interactions merge into a single choice entry until RemoveChoice runs. Each call
        /// overwrites type and owner, and for a Choice-flagged type it moves the choices out of
        /// DATA, leaving DATA.Choices null.
        /// </summary>
        public void AddInteraction(StoryInteraction DATA) {
            if(choiceData == null) {
                choiceData = new LogbookData() { ///Choice Text if needed to Display answer
                    text = null, 
                    isPlayer = true, 
                    choices = new List<StoryChoice>()
                };
                history.Add(choiceData);
            }

            choiceData.type = DATA.Type;
            choiceData.owner = DATA.Owner as DriftwoodIsland.Data.Location;

            if((DATA.Type & StoryInteractionType.Choice) == StoryInteractionType.Choice) {
                for(int i = 0; i < DATA.Choices.Count; i++) {
                    choiceData.choices.Add(DATA.Choices[i]);
                }
                DATA.Choices.Clear();
                DATA.Choices = null;
            }

            // When the log is not open, the new choices are picked up by the UpdateLog that runs
            // on Show.
            if(state == DialogState.OPENED) {
                UpdateLog();
            }
        }
        /// <summary>
        /// Ends the current choice entry, so the next AddInteraction starts a fresh one. The
        /// entry's item was spawned as a LogbookViewItemChoice, and here it drops its choices.
        /// </summary>
        public void RemoveChoice() {
            if(choiceData != null) {
                choiceData.choices = null;
                if(choiceData.viewItem != null) {
                    ((LogbookViewItemChoice)choiceData.viewItem).RemoveChoices();
                }
            }
            choiceData = null;
        }

        public void ForceUpdateLog() {
            UpdateLog();
        }
        /// <summary>
        /// Incremental rebuild that leaves already-shown items in place. It counts the entries
        /// newer than the last spawned item and trims the oldest items so at most elementsPerPage
        /// remain. It then spawns the new ones, adds or removes the close row, lays everything out
        /// from the bottom up and scrolls.
        /// </summary>
        void UpdateLog() {
            ///remove unshown
            int index = history.Count;
            if(items.Count > 0) {
                var last = items.Last.Value;
                // Scans history from the newest end, so i becomes the number of entries after the
                // last shown one. With 10 entries and the last item showing history[7], the match
                // is at i = 2, so two entries are new. If the item's data is not found, all of
                // history counts as new.
                for(int i = 0; i < history.Count; i++) {
                    if(history[history.Count - 1 - i] == last.data) {
                        index = i;
                        break;
                    }
                }

                // The oldest item's offset before trimming, used below to shrink the content by
                // exactly the height removed.
                float oldH = items.First.Value.rectTransform.anchoredPosition.y;

                int countNewToShow = index;
                // With 28 items, 5 new entries and elementsPerPage 30, this removes 3 items. It
                // never removes more items than exist.
                int countToRemove = Mathf.Min(items.Count, Mathf.Max(0, items.Count + countNewToShow - elementsPerPage));
                for(int i = 0; i < countToRemove; i++) {
                    var remove = items.First.Value;
                    items.RemoveFirst();

                    remove.Destroy();
                    PoolManager.Pools["views"].Despawn(remove.transform);
                }

                if(countToRemove > 0 && items.Count > 0) {
                    // Keeps the view on the same pixel offset. The normalized position is
                    // converted to pixels over the old scrollable range and back over the new one,
                    // because the content height changes while the remaining items still hold
                    // their old positions.
                    float oldNor = scrollRect.verticalNormalizedPosition * (scrollRect.content.sizeDelta.y - scrollRect.viewport.rect.height);
                    scrollRect.content.sizeDelta = new Vector2(0f, scrollRect.content.sizeDelta.y + items.First.Value.rectTransform.anchoredPosition.y - oldH);
                    scrollRect.verticalNormalizedPosition = oldNor / (scrollRect.content.sizeDelta.y - scrollRect.viewport.rect.height);
                }
            }

            int animatedCount = 0;

            // Walks the new entries oldest first, so they are appended in order.
            for(int i = index - 1; i >= 0; i--) {
                var data = history[history.Count - 1 - i];
                LogbookViewItem obj;
                if(data.choices != null) {
                    obj = PoolManager.Pools["views"].Spawn("LogbookViewItemChoice", scrollRect.content).GetComponent<LogbookViewItemChoice>();
                }
                else if(data.animationId != null) {
                    obj = PoolManager.Pools["views"].Spawn("LogbookViewItemAnimation", scrollRect.content).GetComponent<LogbookViewItemAnimation>();
                }
                else if(data.text != null) {
                    if(data.isPlayer) {
                        obj = PoolManager.Pools["views"].Spawn("LogbookViewItemChoice", scrollRect.content).GetComponent<LogbookViewItemChoice>();
                    }
                    else {
                        obj = PoolManager.Pools["views"].Spawn("LogbookViewItemLocation", scrollRect.content).GetComponent<LogbookViewItemLocation>();
                        ((LogbookViewItemLocation)obj).SetPrevious(items.Count > 0 ? items.Last.Value as LogbookViewItemLocation: null);
                    }
                }
                else {
                    obj = PoolManager.Pools["views"].Spawn("LogbookViewSeparator", scrollRect.content).GetComponent<LogbookViewItemSeparator>();
                }

                var item = obj;
                item.SetData(this, data);
                // The width is set to the content width and the layout is forced, so sizeDelta.y
                // holds the real height before the stacking step below.
                item.rectTransform.sizeDelta = new Vector2(scrollRect.content.rect.width, item.rectTransform.sizeDelta.y);
                LayoutRebuilder.ForceRebuildLayoutImmediate(item.rectTransform);

                // Must follow SetData because it reads data.loadedFromSave. Restored entries come
                // out DISPLAYED and skip the show animation.
                item.Init();
                items.AddLast(item);

                if(item.state == LogbookViewItem.ItemState.HIDDEN) {
                    // New items appear one after another, at 0.3, 0.7 and 1.1 seconds and so on.
                    item.Show((.3f + animatedCount * .4f));
                    animatedCount++;
                }
            }

            // The close row appears only while the dialog is open and the newest item is not a
            // choice still holding choices. Otherwise it is removed, so the player must answer
            // first.
            if(state == DialogState.OPENED && (items.Count == 0 || !(items.Last.Value is LogbookViewItemChoice) || !((LogbookViewItemChoice)items.Last.Value).HasChoices)) {
                if(closeItem == null) {
                    closeItem = PoolManager.Pools["views"].Spawn("LogbookViewItemClose", scrollRect.content).GetComponent<LogbookViewItemClose>();
                    closeItem.SetData(this, null);
                    closeItem.rectTransform.sizeDelta = new Vector2(scrollRect.content.rect.width, closeItem.rectTransform.sizeDelta.y);
                    closeItem.text = "<i><b><sprite name=icons_exit_log></b></i><space=5>" + Localization.Get(124);
                }
                // Counts the close row so the scroll below lasts long enough to reveal it.
                animatedCount++;
            }
            else {
                if(closeItem != null) {
                    closeItem.Destroy();
                    PoolManager.Pools["views"].Despawn(closeItem.transform);
                    closeItem = null;
                }
            }

            // Stacks rows upward from the bottom. Each row's y is the total height of itself and
            // everything below it, plus 1 per row. A 40-high close row gets y 41, a 100-high item
            // above it gets 142, and the content height becomes the final sum.
            Vector2 ap = Vector2.zero;
            if(closeItem != null) {
                ap.y += closeItem.rectTransform.sizeDelta.y + 1f;
                closeItem.rectTransform.anchoredPosition = ap;
            }
            for(var node = items.Last; node != null; node = node.Previous) {
                ap.y += node.Value.rectTransform.sizeDelta.y + 1f;
                node.Value.rectTransform.anchoredPosition = ap;
            }

            scrollRect.content.sizeDelta = new Vector2(0f, Mathf.Abs(ap.y));

            if(moveToBottom) {
                scrollRect.MoveToBottom();
                moveToBottom = false;
            }
            else {
                // The scroll lasts half a second per row counted in animatedCount.
                scrollRect.ScrollToBottom(animatedCount * .5f);
            }
        }

        public void OnShowAnimationStart() {
            AudioController.Play("logbook_bubble_show");
        }

        /// <summary>
        /// Writes only the newest elementsPerPage entries. The data goes to a .temp file first and
        /// is then moved over the real save, so an exception while serializing leaves the previous
        /// save untouched.
        /// </summary>
        public void Save() {
            List<LogbookData> logData = new List<LogbookData>();
            for(int i = Mathf.Max(0, history.Count - elementsPerPage); i < history.Count; i++) {
                logData.Add(history[i]);
            }

            try {
                Stream stream = File.Open(saveFile + ".temp", FileMode.Create);
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Binder = new VersionDeserializationBinder();
                bformatter.Serialize(stream, new LogbookSaveData(logData));
                stream.Close();

                File.Delete(saveFile);
                File.Move(saveFile + ".temp", saveFile);
                File.Delete(saveFile + ".temp");
            }
            catch(Exception e) {
                Fabric.Crashlytics.Crashlytics.Log("Error saving Logbook: " + e.StackTrace);
            }
        }
        /// <summary>
        /// Replaces history with the saved entries. A missing file only logs a warning. If the
        /// saved list failed to deserialize, the save and any temp file are deleted and history
        /// stays as it was.
        /// </summary>
        public void Load() {
            LogbookSaveData loadData;

            Stream GameStream = null;
            try {
                if(File.Exists(saveFile)) {
                    GameStream = File.Open(saveFile, FileMode.Open);

                    BinaryFormatter bformatter = new BinaryFormatter();
                    bformatter.Binder = new VersionDeserializationBinder();
                    loadData = (LogbookSaveData)bformatter.Deserialize(GameStream);
                    GameStream.Close();

                    //check if savedate was broken
                    if(loadData.error) {
                        File.Delete(saveFile + ".temp");
                        File.Delete(saveFile);
                    }
                    else {
                        history.Clear();
                        history.AddRange(loadData.data);
                    }
                }
                else {
                    Debug.LogWarning(@"No Logbook SAVEFILE");
                }
            }
            catch(Exception e) {
                Fabric.Crashlytics.Crashlytics.Log("Error loading Logbook: " + e.StackTrace);
                Debug.LogError(@"Error loading logbook");
            }
        }

        public void Delete() {
            File.Delete(saveFile + ".temp");
            File.Delete(saveFile);
        }

        /// <summary>
        /// Returns items to the "views" pool if it still exists. If the pool is already gone, each
        /// item's component and GameObject are destroyed directly.
        /// </summary>
        protected override void OnDestroy() {
            SpawnPool SP = null;
            PoolManager.Pools.TryGetValue("views", out SP);
            while(items.First != null) {
                LogbookViewItem item = items.First.Value;
                items.RemoveFirst();
                item.Destroy();
                if(SP != null) {
                    SP.Despawn(item.transform);
                }
                else {
                    Destroy(item);
                    Destroy(item.gameObject);
                }
            }
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Wrapper that Save writes and Load reads. The error flag is set when the entry list cannot be
    /// read, so Load can discard the file.
    /// </summary>
    [Serializable]
    public class LogbookSaveData : ISerializable
    {
        public bool error = false;
        public List<LogbookData> data = null;

        public LogbookSaveData(List<LogbookData> DATA) {
            this.data = DATA;
        }

        public LogbookSaveData(SerializationInfo info, StreamingContext ctxt) {
            //Deserialize logData
            try {
                data = (List<LogbookData>)info.GetValue("data", typeof(List<LogbookData>));
            }
            catch(Exception e) {
                Fabric.Crashlytics.Crashlytics.Log("Error deserializing Logbook: " + e.StackTrace);
                error = true;
            }

        }
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
            info.AddValue("data", data);
        }
    }

    public abstract partial class LogbookViewItem : UnityEngine.EventSystems.UIBehaviour
    {
        [HideInInspector] public LogbookData data;
        protected LogbookView view;
        /// <summary>
        /// HIDDEN until Show, ANIMATING while ShowAnimate runs, and DISPLAYED after OnShow or when
        /// restored from a save.
        /// </summary>
        [HideInInspector] public ItemState state = ItemState.HIDDEN;
        protected Tweener showTween = null;
        [HideInInspector] public RectTransform rectTransform;

        protected abstract void ShowAnimate(float DELAY);

        void dOnSpawned() {
            Debug.Log("Spawned");
        }

        protected override void Awake() {
            rectTransform = transform as RectTransform;
        }
        /// <summary>
        /// Entries restored from a save start visible. Everything else starts inactive and HIDDEN
        /// until UpdateLog calls Show.
        /// </summary>
        public virtual void Init() {
            if(data != null && data.loadedFromSave) {
                state = ItemState.DISPLAYED;
                gameObject.SetActive(true);
            }
            else {
                state = ItemState.HIDDEN;
                gameObject.SetActive(false);
            }
        }

        public virtual bool HasChoices { get { return false; } }
        /// <summary>
        /// Also sets the entry's back link, so code holding only the entry, such as RemoveChoice,
        /// can reach the item.
        /// </summary>
        public virtual void SetData(LogbookView VIEW, LogbookData DATA) {
            this.view = VIEW;
            this.data = DATA;
            if(data != null) {
                data.viewItem = this;
            }
        }

        /// <summary>
        /// Only a HIDDEN item starts its animation, so repeated calls do nothing.
        /// </summary>
        public void Show(float DELAY) {
            if(state != ItemState.HIDDEN) {
                return;
            }
            state = ItemState.ANIMATING;
            this.gameObject.SetActive(true);
            ShowAnimate(DELAY);
        }

        /// <summary>
        /// Marks the item displayed and drops the reference to the finished show tween.
        /// </summary>
        protected void OnShow() {
            showTween = null;
            state = ItemState.DISPLAYED;
        }

        /// <summary>
        /// Runs before the item is despawned to the pool. It unlinks the entry and kills any
        /// running show tween, so the pooled object carries no link or tween into its next use.
        /// </summary>
        public virtual void Destroy() {
            if(data != null) {
                data.viewItem = null;
            }
            if(showTween != null) {
                showTween.Kill(false);
                showTween = null;
            }
            data = null;
        }
    }
}
