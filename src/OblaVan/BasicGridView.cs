/*
 * Base for views that lay out a variable number of pooled child views of type T in a
 * GridLayoutGroup. A subclass sets totalItems and calls Refresh. Refresh despawns surplus items
 * from the end of the list, or spawns and initializes new ones until the count matches. It can
 * then recompute the horizontal spacing so the cells fill the container width. Clear despawns
 * everything and resets the count to zero.
 */
using PathologicalGames;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OblaVan
{
    public class BasicGridView<T> : BasicView where T: BasicView
    {
        [SerializeField]
        protected string prefab;
        [SerializeField]
        protected GridLayoutGroup gridLayout;
        [SerializeField]
        protected RectTransform rectTransform;

        protected int totalItems;
        [SerializeField]
        protected bool calculateSpacing;

        protected List<T> items = new List<T>();
        [SerializeField]
        protected int maxSpacing = 3;
        [SerializeField]
        protected int minSpacing = -200;

        public override void Refresh()
        {
            base.Refresh();

            if (totalItems < items.Count)
            {
                // Items are removed from the tail, so earlier items keep their positions and
                // state.
                for (int i = items.Count - totalItems; i > 0; i--)
                {
                    T item = items[items.Count - 1];
                    items.RemoveAt(items.Count - 1);
                    PoolManager.Pools["views"].Despawn(item.transform);
                }
            }
            else if (totalItems > items.Count)
            {
                for (int i = totalItems - items.Count; i > 0; i--)
                {
                    T item = PoolManager.Pools["views"].Spawn(prefab, rectTransform).GetComponent<T>();
                    // Scale is reset to one on every spawn, so an earlier scale cannot change the
                    // cell size.
                    item.transform.localScale = Vector3.one;
                    item.Init();
                    items.Add(item);
                }
            }
            if(calculateSpacing)
            {
                // Spreads the leftover width across the gaps, then clamps the result to
                // minSpacing..maxSpacing and floors it; a width of 300 with three 120-wide cells
                // gives (300 - 360) / 2 = -30, so the cells overlap by 30.
                float spacing = (rectTransform.sizeDelta.x - (totalItems * gridLayout.cellSize.x)) / (totalItems - 1);
                gridLayout.spacing = new Vector2(Mathf.Floor(Mathf.Min(maxSpacing, Mathf.Max(spacing, minSpacing))), gridLayout.spacing.y);
            }
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Clear()
        {
            base.Clear();

            for (int i = items.Count - 1; i >= 0; i--)
            {
                T item = items[i];
                item.Clear();
                PoolManager.Pools["views"].Despawn(item.transform);
                items.RemoveAt(i);
            }
            totalItems = 0;
        }
    }
}
