/*
 * Keeps one pooled view per model in a named data group and decides which of those views are
 * shown. Refresh drives the cycle: UpdateModels reloads the group's models by groupId, drops views
 * whose model has left the list, and then runs CreationChecker and VisibiltyChecker for each
 * model. Views are spawned and despawned through the "views" pool. modelToViewDictionary holds
 * every spawned view, and viewList holds only the active ones. Selection is stored through
 * Collection under the same groupId, so it persists outside this component. Subclasses fill the
 * empty hooks (AutoSelect, ProcessModels, ProcessViews, UpdateState, UpdateTags, Focus) to add
 * behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland {
    public class BasicGroupView<T, U> : BasicView where T : DriftwoodIsland.Data.Base where U : ContainerView<T> {
        
        [SerializeField] protected GroupOrientation type;
        [SerializeField] protected RectTransform containerTransform;
        [SerializeField] protected string groupId;
        [SerializeField] protected string groupViewName;
        
        protected RectTransform rectTransform;
        protected T currentModel;
        protected BasicGroupView<T, U> groupView;
        public List<T> models;
        protected DriftwoodIsland.Data.Group<T> modelCollection = new DriftwoodIsland.Data.Group<T>();
        public BasicTagManager<U> handleTagManager = new BasicTagManager<U>();
        public BasicTagManager<U> groupTagManager = new BasicTagManager<U>();
        public List<U> viewList = new List<U>();
        protected Dictionary<T, U> modelToViewDictionary = new Dictionary<T, U>();

        public GroupOrientation Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected model has no spawned view,
        /// for example after CreationChecker rejected it.
        /// </summary>
        public virtual U CurrentView {
            get {
                U currentView = null;
                if (currentModel == null) return null;
                modelToViewDictionary.TryGetValue(currentModel, out currentView);
                return currentView;
            }
        }

        public T CurrentModel {
            get {
                return currentModel;
            }
        }

        protected override void Awake() {
            base.Awake();
        }

        public virtual void Load() {
            Init();
        }

        public virtual void Reload() {
            // Replaces models with the group's current list every time; UpdateModels and Refresh
            // stop early when this comes back null.
            models = Collection.GetGroup<T>(groupId);
        }

        private void AddAll(List<T> models) {
            Log.log(this, "Added {0} models", models.Count);
        }

        private void RemoveAll(List<T> models) {
            Log.log(this, "Added {0} models", models.Count);
        }

        protected virtual bool CreationChecker(T model) {
            // A view is created only for models that are not sealed; sealed models have any
            // existing view despawned in UpdateModels.
            return !model.IsSealed();
        }

        protected virtual bool VisibiltyChecker(T model) {
            // Returns false here, so in this class every spawned view stays inactive and out of
            // viewList until a subclass overrides this check.
            return false;
        }

        public virtual U Get(T model) {
            U view = null;
            modelToViewDictionary.TryGetValue(model, out view);
            return view;
        }

        /// <summary>
        /// Activates a spawned view and puts it in the shown list; adding the same view twice is
        /// ignored, so Refresh is not repeated.
        /// </summary>
        public virtual void Add(U view) {
            if (viewList.Contains(view)) return;
            if (!view.gameObject.activeSelf) view.gameObject.SetActive(true);
            viewList.Add(view);
            view.Refresh();
        }

        /// <summary>
        /// Deactivates the view and takes it out of the shown list, but leaves it spawned and
        /// mapped to its model.
        /// </summary>
        public virtual void Remove(U view) {
            if (!viewList.Contains(view)) return;
            if (view.gameObject.activeSelf) view.gameObject.SetActive(false);
            viewList.Remove(view);
        }

        /// <summary>
        /// Spawns a view for a model that has none yet, under containerTransform, with its active
        /// state set from VisibiltyChecker. The scale is reset to one because pooled objects can
        /// come back with another scale. A model that already has a view is skipped.
        /// </summary>
        public virtual void Add(T model) {
            if (!modelToViewDictionary.ContainsKey(model)) {
                U view = PoolManager.Pools["views"].Spawn(groupViewName, containerTransform).GetComponent<U>();
                view.gameObject.SetActive(VisibiltyChecker(model));
                view.Init();
                view.Model = model;
                view.transform.localScale = Vector2.one;
                modelToViewDictionary.Add(model, view);
            }
        }

        /// <summary>
        /// Clears the view and returns it to the pool, then drops the mapping; a model with no view
        /// is ignored.
        /// </summary>
        public virtual void Remove(T model) {
            U view = null;
            if (modelToViewDictionary.TryGetValue(model, out view)) {
                view.Clear();
                PoolManager.Pools["views"].Despawn(view.transform);
                modelToViewDictionary.Remove(model);
            }
        }

        /// <summary>
        /// Calling with no argument clears the selection by passing a null model.
        /// </summary>
        public virtual void Select() {
            T model = null;
            Select(model);
        }

        public virtual void Select(U view) {
            if (view != null) {
                Select(view.Model);
            }
        }

        /// <summary>
        /// The sound plays only when the selection changes to a non-null model. The null selection
        /// is still saved. Selecting a model clears its IsNew flag.
        /// </summary>
        public virtual void Select(T model) {
            if (model != currentModel && model != null) {
                AudioController.Play("select_item");
            }

            currentModel = model;
            SaveCurrent(model);

            if (model == null) return;
            currentModel.IsNew = false;
        }

        protected virtual void AutoSelect() {

        }

        public virtual void Focus(T model) {

        }

        /// <summary>
        /// Forwards the view's model to Focus(T); a null view does nothing.
        /// </summary>
        public virtual void Focus(U view) {
            T model = null;
            if (view != null) {
                model = view.Model;
            } else {
                return;
            }
            Focus(model);
        }

        protected virtual void SaveCurrent(T model) {
            Collection.SetSelected(groupId, model);
        }

        protected virtual T LoadCurrent() {
            T loaded_model = Collection.GetSelected<T>(groupId);
            return loaded_model;
        }

        /// <summary>
        /// The order matters: views must be synced to the models before AutoSelect and the per-view
        /// refresh. State and tags are updated last, over the refreshed views. Only views in
        /// viewList, the visible ones, are refreshed.
        /// </summary>
        public override void Refresh() {
            UpdateModels();
            if (models == null) return;

            AutoSelect();
            for (int i = 0; i < viewList.Count; i++) {
                U view = viewList[i];
                Refresh(view);
            }
            UpdateState();
            UpdateTags();
        }

        public virtual void Refresh(T model) {
            if (model != null) {
                U view = null;
                if (modelToViewDictionary.TryGetValue(model, out view)) {
                    Refresh(view);
                }
            }
        }

        public virtual void Refresh(U view) {
            if (view != null)
                view.Refresh();

        }

        protected virtual void ProcessModels() {

        }

        protected virtual void ProcessViews() {

        }

        /// <summary>
        /// Iterates over a copy because Remove(view) changes viewList during the loop. The view
        /// leaves viewList before Remove(model) despawns it.
        /// </summary>
        protected virtual void Cleanup() {
            if (models != null) {
                List<U> list = viewList.ToList();
                foreach (U view in list) {
                    if (!models.Contains(view.Model)) {
                        Remove(view);
                        Remove(view.Model);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a model that is sealed and already has a view fails CreationChecker. Its view
        /// is deactivated and removed from viewList, and then Remove(model) despawns it. A
        /// creatable model is shown only if VisibiltyChecker also passes.
        /// </summary>
        public virtual void UpdateModels() {
            Reload();
            Cleanup();
            if (models == null) return;
            ProcessModels();
            for (int i = 0; i < models.Count; i++) {
                T model = models[i];
                bool creationPassed = CreationChecker(model);
                bool visibiltyPassed = VisibiltyChecker(model);
                if (creationPassed) {
                    Add(model);
                }
                U view;
                if (modelToViewDictionary.TryGetValue(model, out view)) {
                    if (visibiltyPassed && creationPassed) {
                        Add(view);
                    } else {
                        Remove(view);
                    }
                }
                if (!creationPassed) {
                    Remove(model);
                }
            }
            ProcessViews();
        }

        /// <summary>
        /// Marks every loaded model as no longer new, then lets UpdateTags redraw.
        /// </summary>
        public virtual void ClearTags() {
            if(models == null) { return; };
            for(int i = 0; i < models.Count; i++) {
                T model = models[i];
                model.IsNew = false;
            }
            UpdateTags();
        }

        public virtual void UpdateTags() {

        }

        protected virtual void UpdateState() {

        }

        public virtual void PlaySoundComplete() {
            AudioController.Play("task_complete");
        }

        public override void Init() {
            base.Init();
            rectTransform = GetComponent<RectTransform>();
        }

        protected virtual void OnHandleDown(PointerEventData data) {
        }

        protected virtual void OnContainerStartDrag(PointerEventData data) {

        }

        protected virtual void OnContainerEndDrag(PointerEventData data) {

        }

        /// <summary>
        /// A coroutine that must be started with StartCoroutine. It refreshes the model's view
        /// after the delay, and does nothing if the model has no view by then.
        /// </summary>
        public virtual IEnumerator RefreshDelay(T model, float delay) {
            yield return new WaitForSeconds(delay);
            Refresh(model);
            yield return null;
        }
        public virtual void Close() {
        }

        public virtual void Open() {
        }
    }       
}
