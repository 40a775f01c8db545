/*
 * Flip-book animation for a UI Image. All sprites under a Resources path are loaded once in Awake.
 * While the object is enabled, a coroutine steps through them at fps frames per second, resizing
 * the image to each sprite and centering it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace OblaVan
{
    [System.Serializable]
    public class AnimationView : MonoBehaviour
    {
        public Image image;
        public string id = "anim";
        public float fps = 1f;
        public bool startAtRandom = true;

        private Sprite[] sprites;
        private int current;

        private void Awake()
        {
            sprites = Resources.LoadAll<Sprite>(id);
        }

        private void OnEnable()
        {
            // The start index is either random or the last index, so with startAtRandom off the
            // first step of the loop shows frame 0.
            current = startAtRandom ? Random.Range(0, sprites.Length - 1) : sprites.Length - 1;
            StartCoroutine(Animation(fps));
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        IEnumerator Animation(float fps)
        {
            WaitForSeconds wait = new WaitForSeconds(1f / fps);
            while (true)
            {
                // Adds one and wraps around: with 4 sprites, current 3 becomes (4 + 1 + 3) % 4 =
                // 0.
                current = sprites.Length == 0 ? 0 : (sprites.Length + 1 + current) % sprites.Length;
                image.sprite = sprites[current];
                image.SetNativeSize();
                image.rectTransform.anchoredPosition = Vector2.zero;
                yield return wait;
            }
        }
    }
}
