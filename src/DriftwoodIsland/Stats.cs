/*
 * Spawns StatView components from the "stats" pool into one container and keeps them in a list in
 * spawn order. Views can be found by type or index and despawned one by one or all at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using PathologicalGames;

namespace DriftwoodIsland {
    public class Stats {

        protected RectTransform container;

        protected List<StatView> list;

        public Stats(RectTransform container) {
            this.container = container;
            this.list = new List<StatView>();
        }

        public virtual U Add<U>() where U : StatView {

            U view = null;

            // The prefab is looked up by the view's class name, so Add<SpacerStatView>() spawns
            // the pool item named SpacerStatView.
            string statViewPrefabName = typeof(U).Name;

            view = PoolManager.Pools["stats"].Spawn(statViewPrefabName, this.container).GetComponent<U>();

            this.list.Add(view);

            view.Clear();
            view.Init();

            if (!view.gameObject.activeSelf) {
                view.gameObject.SetActive(true);
            }

            return view;
        }
        public virtual void Remove<U>(U view) where U : StatView {

            if (view == null) {
                // A null view is only removed from the list; nothing is despawned.
                this.list.Remove(view);
                return;
            }

            if (!view.gameObject.activeSelf) {
                view.gameObject.SetActive(true);
            }

            PoolManager.Pools["stats"].Despawn(view.transform);

            view.Clear();

            this.list.Remove(view);
        }

        public virtual void Remove(int i) {

            StatView view = this.Get<StatView>(i);
            this.Remove<StatView>(view);
        }

        public int Count {
            get { return this.list.Count; }
        }

        /// <summary>
        /// Searches from the end, so it returns the most recently added view of type U, or null if
        /// there is none.
        /// </summary>
        public virtual U Get<U>() where U : StatView {
            if (this.list.Count > 0) {
                for (int i = list.Count - 1; i >= 0; i--) {
                    U view = this.list[i] as U;
                    if (view != null) {
                        return view;
                    }
                }
            }

            return null;
        }

        public virtual U Get<U>(int i) where U : StatView {
            return ((i > -1) && (i < this.list.Count)) ? this.list[i] as U : null;
        }

        public virtual void Clear() {
            // Each pass removes the entry at index 0, so the loop ends once every view has been
            // despawned.
            while (this.list.Count > 0) {
                this.Remove<StatView>(this.list[0]);
            }
        }
    }

}
