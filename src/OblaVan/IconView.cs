/*
 * Icon view that shows a sprite by setting it as the image's override sprite and resizing the
 * image to that sprite's native size through DisplayUtil.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland;

namespace OblaVan
{
    public class IconView : BasicView
    {
        [SerializeField]
        protected Image image;

        private Sprite sprite;
        public Sprite Sprite
        {
            get { return sprite; }
            set
            {
                sprite = value;
                image.overrideSprite = sprite;
                DisplayUtil.SetNativeSizeFromSprite(image, image.overrideSprite);
            }
        }
    }
}
