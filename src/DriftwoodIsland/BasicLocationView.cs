/*
 * A generic location view over a Data.Location model that keeps two Stats groups in one shared
 * container and a selected flag whose setter triggers a refresh.
 */
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;
using OblaVan;

namespace DriftwoodIsland
{
    public class BasicLocationView<T> : ContainerView<T> where T : Data.Location
    {
        [SerializeField]
        protected Sprite fullSprite;

        [SerializeField]
        protected RectTransform statsContainer;
        protected Stats mainStats;
        protected Stats changableStats;

        [SerializeField]
        protected bool selected;
        protected RectTransform rectTransform;

        /// <summary>
        /// Clear runs first so that stats from an earlier Init are emptied before both groups are
        /// recreated on the same container.
        /// </summary>
        public override void Init()
        {
            Clear();
            mainStats = new Stats(statsContainer);
            changableStats = new Stats(statsContainer);
        }

        protected override void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        public bool Selected
        {
            get { return selected; }
            // Every assignment refreshes, even when the value is unchanged.
            set
            {
                selected = value;
                Refresh();
            }
        }

        protected virtual void Select()
        {

        }

        /// <summary>
        /// The null checks cover a Clear that runs before Init has created the groups, and selected
        /// is reset here without a Refresh.
        /// </summary>
        public override void Clear()
        {
            if (changableStats != null)
            {
                changableStats.Clear();
            }

            if (mainStats != null)
            {
                mainStats.Clear();
            }
            selected = false;
        }

    }
}
