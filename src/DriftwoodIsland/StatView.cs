/*
 * Base view for a single stat, sharing an icon image, a full image, a text field and display flags
 * with its subclasses. The subclasses write these fields in their own Refresh overrides.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland {
	public class StatView : BasicView {
        /// <summary> Sprite for the full image  </summary>
        public Sprite FullSprite { get { return fullSprite; } set { if(fullSprite != value) { fullSprite = value; fullImage.sprite = fullSprite; } } }
        /// <summary>
        /// The icon is resized to the sprite's native size on every assignment, even when the
        /// sprite is unchanged.
        /// </summary>
        public Sprite IconSprite { set { if(iconImage.sprite != value) { iconImage.sprite = value;} DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite); } }
        public bool ShowCurrent { get { return showCurrent; } set { showCurrent = value; } }
        public bool ShowMax { get { return showMax; } set { showMax = value; } }
        public bool ShowSign { get { return showSign; } set { showSign = value; } }
        public bool CanAnimate { get { return canAnimate; } set { canAnimate = value; } }

		[SerializeField]
		protected Image iconImage;
        [SerializeField]
        protected Image fullImage;
		/// <summary>
		/// Not serialized: Awake fills it from the full image's parent, and it stays null when
		/// there is no full image.
		/// </summary>
		protected RectTransform fullImageParent;
        [SerializeField]
        protected TextMeshProUGUI statText;
        [SerializeField]
        protected bool showCurrent = true, showMax, showSign = true;
        [SerializeField]
        protected bool canAnimate = true;

        private Sprite fullSprite; 

        protected override void Awake() {
            base.Awake();
            if(fullImage != null)
                fullImageParent = fullImage.rectTransform.parent as RectTransform;
		}
    } 
}
