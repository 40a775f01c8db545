/*
 * Rush button that shows a diamond cost and, when clicked, spends it through the Rush delegate.
 * The owner supplies Calculate, which returns the cost modifier (or null when there is nothing to
 * rush), and Rush, which performs the action. Refresh reruns Calculate every three seconds while
 * the object is enabled, hiding the button on null and tracking whether the player can afford it.
 * Clicking either commits directly, asks for confirmation above a cost threshold, or opens the
 * missing-resources flow. Show and Hide animate scale and layout height with DOTween, and the
 * object is deactivated at the end of the hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;

namespace DriftwoodIsland {
    public class RushStatView : StatView {
		public bool shown { get { return _shown; } }
		[SerializeField]
		public bool smallText;
        public bool payed { get { return _payed; } }
        [SerializeField]
        private LayoutElement layout;
        [SerializeField]
        private RectTransform content;
        /// <summary>
        /// Both delegates default to no-ops so they can be called before an owner assigns them;
        /// Init resets them to these defaults.
        /// </summary>
        public System.Action<ItemModifier> Rush = (mod) => { };
        public System.Func<ItemModifier> Calculate = () => null;
        /// <summary>
        /// False when Calculate gave null or the shop cannot pay. OnClick uses it to choose between
        /// committing the rush and opening the missing-resources flow.
        /// </summary>
        private bool available = true;
        private bool _shown = true;
        private ItemModifier itemModifier;
        private bool _payed;
        private IEnumerator _coroutine;
        /// <summary>
        /// One cached three-second wait, reused for every loop of UpdateCost.
        /// </summary>
        private WaitForSeconds _waitForSeconds = new WaitForSeconds(3);

        private const string STRING_FORMAT_SMALL = "{0} <b><i><sprite name=icons_diamond_min></i></b>";
        private const string STRING_FORMAT_BIG = "{0} <b><i><sprite name=icons_diamond></i></b>";

        public void Show() {
            _shown = true;

            // While the tutorial blocks rushing, the view counts as shown but stays inactive.
            if(canAnimate && !Game.Tutorial.CanUse("rush")) {
                return;
            }
            
            gameObject.SetActive(true);
            if(canAnimate) {
                AudioController.Play("rush_button_show");
                
                // Earlier tweens are killed and the scale reset to zero, so repeated Show calls
                // restart the pop-in from zero instead of stacking.
                content.DOKill();
                content.localScale = Vector3.zero;
                content.DOScale(Vector3.one, (0.3f)).SetEase(Ease.OutBack).SetDelay(0.2f).OnComplete(OnShow);

                // When the element takes part in layout, its height also grows from 0 to 23 so
                // that neighbours slide aside.
                if(!layout.ignoreLayout) {
                    layout.DOKill();
                    layout.preferredHeight = 0;
                    layout.DOPreferredSize(new Vector2(layout.preferredWidth, 23), 0.4f).SetEase(Ease.OutBack);
                }
            } 
        }

		public void Hide() {
            _shown = false;

            if(canAnimate) {
                content.DOKill();

                // In layout, the height collapse starts 0.2 s later and its completion deactivates
                // the object. Outside layout, the scale tween's completion does it. Without
                // animation, deactivation is immediate.
                if(!layout.ignoreLayout) {
                    content.DOScale(Vector3.zero,(0.3f)).SetEase(Ease.InBack);
                   
                    layout.DOKill();
                    layout.DOPreferredSize(new Vector2(layout.preferredWidth, 0), 0.4f).SetEase(Ease.InBack).SetDelay(0.2f).OnComplete(OnHide);
                }
                else {
                    content.DOScale(Vector3.zero,(0.3f)).SetEase(Ease.InBack).OnComplete(OnHide);
                }
            }
            else OnHide();
        }

        private void OnShow() {
        }

        private void OnHide() {
            gameObject.SetActive(false);
        }
        
		public void OnClick() {
            if(!_shown) return;
            AudioController.Play("rush_button_click");

            // Refresh runs first so the price and affordability are current at the moment of the
            // click.
            Refresh();
            if(available) {
                // Costs are negative values. With a threshold of 10, a cost of -15 is below -10
                // and asks for confirmation, while -5 commits at once. The confirmation dialog is
                // given a function that recomputes the cost, so it shows a positive number.
                int cost = Mathf.FloorToInt(itemModifier.Add().current);
                if(cost < -GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD)) {
                    ConfirmationView.instance.Show(CommitRush, () => Mathf.Abs(Mathf.FloorToInt(itemModifier.Add().current)));
                }
                else CommitRush(true);
            }
            else if(itemModifier != null) {
                MissingInfo info = MissingManager.instance.Buy(itemModifier);
                // After the missing-resources purchase, the callback reruns OnClick so the rush
                // can go ahead.
                info.callback = OnClick;
                MissingView.instance.Show(info);
            }
        }

        private void CommitRush(bool COMMIT) {

            // Receives the confirmation result; a false answer does nothing.
            if(!COMMIT) return;
            Rush(itemModifier);
		}

        protected override void OnEnable() {
            // Any running loop is stopped before a new one starts, so each enable has one refresh
            // loop. Unity stops coroutines when the object is deactivated, and this restarts it.
            if(_coroutine != null) {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }
            StartCoroutine(_coroutine = UpdateCost());
        }

        protected override void OnDisable() {
        }

        private IEnumerator UpdateCost() {
            while(true) {
                Refresh();
                yield return _waitForSeconds;
            }
        }

        public override void Init() {
            // Clear runs before base.Init and deactivates the view, so a reused view starts hidden
            // with no cost.
            Clear();
            base.Init();

            Rush = (mod) => { };
            Calculate = () => null;
            available = true;
            gameObject.SetActive(false);
            _shown = false;
            itemModifier = null;
        }
		/// <summary> Refresh view information </summary>
		public override void Refresh() {
            base.Refresh();
            itemModifier = Calculate();
            if(itemModifier == null) {
                // A null modifier hides the button. Hide may deactivate the object, which also
                // stops the refresh loop.
                available = false;
                Hide();
                return;
            }
            available = ShopManager.instance.CanPay(itemModifier);
            bool zero = Mathf.Approximately(0, itemModifier.Current);
            // The cost is shown as an absolute value with a small or large diamond sprite. A zero
            // cost shows localized text 651 instead.
            if(smallText && !zero) statText.text = string.Format(STRING_FORMAT_SMALL, Mathf.Abs(itemModifier.Current).ToString());
            else if(!zero) statText.text = string.Format(STRING_FORMAT_BIG, Mathf.Abs(itemModifier.Current).ToString());
            else statText.text = Localization.Get(651);

            // Without a version override, the icon is shown. With one, only the Half rush type
            // swaps the icon for the full image.
            if(Collection.CookBook.VersionOverride != null) {
                switch(Collection.CookBook.VersionOverride.RushType) {
                    // Full and Promotional show the icon. Only Half switches to the full image.
                    case RushType.Full: {
                        iconImage.gameObject.SetActive(true);
                        fullImage.gameObject.SetActive(false);
                    }
                    break;
                    case RushType.Promotional: {
                        iconImage.gameObject.SetActive(true);
                        fullImage.gameObject.SetActive(false);
                    }
                    break;
                    case RushType.Half: {
                        iconImage.gameObject.SetActive(false);
                        fullImage.gameObject.SetActive(true);
                    }
                    break;
                }
            }
            else {
                iconImage.gameObject.SetActive(true);
                fullImage.gameObject.SetActive(false);
            }
        }

		public override void Clear() {
            _shown = false;
            // References are null-checked so Clear can run even when they are unassigned.
            if(content != null)
                content.DOKill();
            if(layout != null)
                layout.DOKill();
            itemModifier = null;
            gameObject.SetActive(false);
            base.Clear();
		}
	}
}
