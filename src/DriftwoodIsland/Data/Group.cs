/*
 * Keeps a master list of models and splits it into visible and hidden lists with the Filter
 * predicate. Every mutator (Add, Insert, Remove, Load) edits _allModels and then calls Update.
 * Update reconciles both lists against the master list and collects newly shown models in Added
 * and newly hidden or dropped ones in Removed. It applies these through ApplyChanges, runs
 * AfterUpdate, then raises OnChange if anything moved. Callers must call Update themselves after
 * changing what Filter returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Data {
    /// <summary>
    /// UnityEvent&lt;T0&gt; is abstract, so this subclass is needed to create the change event as a
    /// field.
    /// </summary>
    public class GroupChangeEvent<U> : UnityEvent<U> { }
}

namespace DriftwoodIsland.Data {
    /// <summary>
    /// Payload of one Update pass: Added holds models that became visible, and Removed holds models
    /// that failed Filter or left the master list.
    /// </summary>
    public class GroupChange<T> where T : class {
        public List<T> Added = new List<T>();
        public List<T> Removed = new List<T>();
    }

    public class Group<T> where T : class {
        protected List<T> _allModels = new List<T>();
        protected List<T> _hiddenModels = new List<T>();
        protected List<T> _visibleModels = new List<T>();

        /// <summary>
        /// Load keeps the very list this returns as the master list, not a copy of it.
        /// </summary>
        public Func<List<T>> Reload = delegate () { return new List<T>(); };

        public Func<T, bool> Filter = delegate (T model) { return true; };

        public Action AfterUpdate = new Action(delegate () { });

        public Func<List<T>> Order = delegate () { return null; };

        public GroupChangeEvent<GroupChange<T>> OnChange = new GroupChangeEvent<GroupChange<T>>();

        public Group() {
            // Order defaults to the live visible list, not a copy; nothing in this class calls it.
            this.Order = delegate () { return this._visibleModels; };
        }

        public int Count {
            get { return this._visibleModels.Count; }
        }

        public void Add(T model) {
            if (this._allModels.Contains(model)) {
                return;
            }
            this._allModels.Add(model);
            this.Update();
        }

        /// <summary>
        /// An index past the end is clamped to the last slot, so with three models index 5 inserts
        /// at 2, before the final model rather than after it; an empty list simply appends.
        /// </summary>
        public void Insert(T model, int index) {
            if (this._allModels.Contains(model)) {
                return;
            }

            if (index < 0 || index >= this._allModels.Count) {
                index = Mathf.Clamp(index, 0, this._allModels.Count - 1);
            }

            if (this._allModels.Count > 0) {
                this._allModels.Insert(index, model);
            } else {
                this._allModels.Add(model);
            }
            this.Update();
        }

        public void Remove(T model) {
            if (!this._allModels.Contains(model)) {
                return;
            }
            this._allModels.Remove(model);
            this.Update();
        }

        /// <summary>
        /// Unlike Add(T), this skips the duplicate check, so a model can appear twice in the master
        /// list.
        /// </summary>
        public void Add(List<T> models) {
            this._allModels.AddRange(models);
            this.Update();
        }

        public void Remove(List<T> models) {
            foreach (var model in models) {
                this._allModels.Remove(model);
            }
            this.Update();
        }

        /// <summary>
        /// Indexes the visible list only; any index outside 0..Count-1 yields null instead of
        /// throwing.
        /// </summary>
        public virtual T Get(int index) {
            if (index < 0) {
                return null;
            }
            if (index >= this.Count) {
                return null;
            }
            return this._visibleModels[index];
        }

        public virtual List<T> AllModels {
            get { return _allModels.ToList(); }
        }

        public virtual List<T> VisibleModels {
            get { return _visibleModels.ToList(); }
        }

        public void Load() {
            this._allModels = this.Reload();
            this.Update();
        }

        public virtual void Update() {
            var groupChange = new GroupChange<T>();

            // New models start hidden, so the Filter pass below decides whether they become
            // visible.
            foreach (var model in this._allModels) {
                if ((!this._visibleModels.Contains(model)) &&
                   (!this._hiddenModels.Contains(model))) {
                    this._hiddenModels.Add(model);
                }
            }

            if (this._hiddenModels.Count > 0) {
                for (int i = this._hiddenModels.Count - 1; i >= 0; i--) {
                    var model = this._hiddenModels[i];
                    if ((this._allModels == null) ||
                        (this._allModels.Count == 0) ||
                        (!this._allModels.Contains(model))) {
                        this._hiddenModels.Remove(model);
                    }
                }
            }

            // Models gone from the master list are dropped from the visible list and reported as
            // removed.
            if (this._visibleModels.Count > 0) {
                for (int i = this._visibleModels.Count - 1; i >= 0; i--) {
                    var model = this._visibleModels[i];
                    if ((this._allModels == null) || 
                        (this._allModels.Count == 0) || 
                        (!this._allModels.Contains(model))) {
                        this._visibleModels.Remove(model);
                        groupChange.Removed.Add(model);
                    }
                }
            }

            // Walking backwards lets items be removed while iterating, so models shown in one pass
            // end up appended in reverse master-list order.
            if (this._hiddenModels.Count > 0) {
                for (int i = this._hiddenModels.Count - 1; i >= 0; i--) {
                    var model = this._hiddenModels[i];
                    if (this.Filter(model) && this._hiddenModels.Contains(model)) {
                        this._hiddenModels.Remove(model);
                        groupChange.Added.Add(model);
                    }
                }
            }

            if (this._visibleModels.Count > 0) {
                for (int i = this._visibleModels.Count - 1; i >= 0; i--) {
                    var model = this._visibleModels[i];
                    if (!this.Filter(model) && this._visibleModels.Contains(model)) {
                        this._visibleModels.Remove(model);
                        groupChange.Removed.Add(model);
                    }
                }
            }

            this.ApplyChanges(groupChange);

            this.AfterUpdate();

            // OnChange fires only when the pass moved at least one model, and only after
            // AfterUpdate has run.
            if (groupChange.Added.Count > 0 || groupChange.Removed.Count > 0) {
                this.OnChange.Invoke(groupChange);
            }
        }

        /// <summary>
        /// Appends each added model to the visible list and each removed model to the hidden list,
        /// skipping any already there.
        /// </summary>
        protected virtual void ApplyChanges(GroupChange<T> groupChange) {

            foreach (var model in groupChange.Added) {
                if (!this._visibleModels.Contains(model)) {
                    this._visibleModels.Add(model);
                }
            }

            foreach (var model in groupChange.Removed) {
                if (!this._hiddenModels.Contains(model)) {
                    this._hiddenModels.Add(model);
                }
            }
        }
    }
}
