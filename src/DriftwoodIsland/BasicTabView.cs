/*
 * A tab button with two visual states: an active image and a passive image. Show and Hide swap
 * which image is visible and which one the Toggle tints. Shrink and Expand tween the tab's
 * flexible width between 0 and 1.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using OblaVan;

namespace DriftwoodIsland {
    public class BasicTabView : BasicView {
        [SerializeField]protected Image activeImage;
        [SerializeField]protected Image passiveImage;
        [SerializeField]protected LayoutElement layoutElement;
        [SerializeField]protected Toggle toggle;

        public Toggle Toggle {
            get {
                return toggle;
            }
        }

        public virtual void Show() {
            toggle.targetGraphic = activeImage;

            // The activeSelf checks skip SetActive calls when the image is already in the wanted
            // state.
            if (passiveImage.gameObject.activeSelf) { 
                passiveImage.gameObject.SetActive(false);
            }

            if (!activeImage.gameObject.activeSelf) {
                activeImage.gameObject.SetActive(true);
            }
        }

        public virtual void Hide() {
            
            toggle.targetGraphic = passiveImage;
            
            if (!passiveImage.gameObject.activeSelf) {
                passiveImage.gameObject.SetActive(true);
            }

            if (activeImage.gameObject.activeSelf) {
                activeImage.gameObject.SetActive(false);
            }
        }

        public virtual void Shrink() {
            // DOKill(true) finishes any running size tween first. The -1 height leaves flexible
            // height unset, so only the width animates over 0.3 seconds.
            layoutElement.DOKill(true);
            layoutElement.DOFlexibleSize(new Vector2(0f, -1), 0.3f).SetEase(Ease.InOutSine);
        }

        public virtual void Expand() {
            layoutElement.DOKill(true);
            layoutElement.DOFlexibleSize(new Vector2(1f, -1), 0.3f).SetEase(Ease.InOutSine);
        }
    }
}
