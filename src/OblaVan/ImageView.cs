/*
 * Image view whose Sprite setter assigns the sprite and redraws, while Init clears it. Refresh
 * resets the scale and, when useNativeSize is on, sizes the image to the sprite's pixel rect,
 * doubled when doubleSize is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OblaVan
{
    public class ImageView : BasicView
    {
        [SerializeField]
        protected Image image;
        [SerializeField]
        protected bool doubleSize;
        [SerializeField]
        protected bool useNativeSize = true;

        public Sprite Sprite
        {
            get { return image.sprite; }
            set
            {
                image.sprite = value;
                Refresh();
            }
        }

        public Image Image
        {
            get { return image; }
        }

        public override void Init()
        {
            base.Init();

            image.sprite = null;
        }

        public override void Refresh()
        {
            base.Refresh();

            image.transform.localScale = Vector3.one;
            float s = 1f;
            if (doubleSize)
            {
                s = 2f;
            }

            if (useNativeSize)
            {
                image.SetNativeSize();
                if (image.sprite != null)
                {
                    // This size is applied after SetNativeSize and overrides it: a 40x30 sprite
                    // with doubleSize set ends up 80x60.
                    image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width * s, image.sprite.rect.height * s);
                }
            }
        }
    }
}
