/*
 * Shows a time-limited value pack offer. UpdateContent swaps in a new content view, stretches it
 * over the container and fills the price, discount and title from its RawData. It also records the
 * dialog height. Show scales the dialog in at that height. OnShowStart starts a countdown that
 * updates the time-left label and hides the dialog once the pack is bought. OnBuyClick raises
 * onBuy with the raw data and navigates back. OnHideEnd destroys the content, so Show(content,
 * data) must provide new content before the next showing.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland {

	public class ValuePackView : DialogView {

		[SerializeField] [Header("Value Pack Name")] TextMeshProUGUI packNameText;

		[SerializeField] [Header("Buy Button")] Button buyButton;
		[SerializeField] Sprite buttonDiscountPrice;
		[SerializeField] Sprite buttonFullPrice;
		[SerializeField] TextMeshProUGUI buyButtonText;
		[SerializeField] TextMeshProUGUI buyButtonOffText;

		[Header ( "Time" )]
		[SerializeField] RectTransform ribbon;
		[SerializeField] TextMeshProUGUI timeLeft;

		[Header ( "Container" )]
		[SerializeField] RectTransform _container;

		ValuePackContent _content;

		public ValuePackEvent onBuy = new ValuePackEvent ();

		const float padding = 110;
		/// <summary>
		/// The dialog height is the content's own rect height plus 110, e.g. content 400 high gives
		/// 510.
		/// </summary>
		float height = padding;

		WaitForSeconds _waitMin = new WaitForSeconds ( 60f );
		WaitForSeconds _waitSec = new WaitForSeconds ( 1f );

		public void UpdateContent( ValuePackContent content, ValuePackData data ) {
			if ( _content != null ) {
				Destroy ( _content.gameObject );
				_content = null;
			}

			_content = content;

			var trans = _content.transform as RectTransform;

			// The height is read before the content is re-anchored below, so it uses the content's
			// prefab height.
			height = trans.rect.height + padding;

			trans.anchoredPosition = Vector2.zero;
			// Stretching the anchors and zeroing sizeDelta make the content fill _container after
			// SetParent with worldPositionStays false.
			trans.anchorMin = Vector2.zero;
			trans.anchorMax = Vector2.one;
			trans.sizeDelta = Vector2.zero;

			trans.SetParent ( _container, false );

			_content.UpdateContent ( data );

			buyButtonText.text = _content.RawData.Price;
			buyButtonOffText.text = _content.RawData.Discount;

			// isDiscount turns on the ribbon and the "off" text together and selects the discount
			// button sprite.
			ribbon.gameObject.SetActive ( _content.RawData.settings.isDiscount );

			buyButton.image.overrideSprite = _content.RawData.settings.isDiscount ? buttonDiscountPrice : buttonFullPrice;
			buyButtonOffText.gameObject.SetActive ( _content.RawData.settings.isDiscount );
			packNameText.text = string.Format ( "<i><b><sprite name=popup_title_ornament_single></b></i><space=5>{0}<space=5><i><b><sprite name=popup_title_ornament_single></b></i>", _content.RawData.BundleTitle );
		}

		private IEnumerator UpdateTime() {
			// The time left is recomputed from settings.end and Hourglass.ProjectedNow on every
			// pass, and the loop ends once it is no longer positive.
			for ( TimeSpan span = _content.RawData.settings.end - Hourglass.ProjectedNow; span > TimeSpan.Zero; span = _content.RawData.settings.end - Hourglass.ProjectedNow ) {
				if ( span < TimeSpan.Zero ) {
					yield break;
				}

				if ( _content.RawData.settings.isBought ) {
					Hide ();
					yield break;
				}

				// Each unit is the floored total, not a component. For example, 2h30m shows "2h"
				// and rechecks after 60 s, 45m20s shows "45m" and is refreshed every second, and
				// under a minute shows plain seconds.
				int h = Mathf.FloorToInt ( ( float ) span.TotalHours );
				int m = Mathf.FloorToInt ( ( float ) span.TotalMinutes );
				int s = Mathf.FloorToInt ( ( float ) span.TotalSeconds );

				if ( h > 0 ) {
					timeLeft.SetText ( "{0}h", h );
					yield return _waitMin;
				} else if ( m > 0 ) {
					timeLeft.SetText ( "{0}m", m );
					yield return _waitSec;
				} else if ( s > 0 ) {
					timeLeft.SetText ( "{0}", s );
					yield return _waitSec;
				} else {
					timeLeft.text = string.Empty;
					yield break;
				}
			}

			yield return null;
		}

		public void OnBuyClick() {
			onBuy.Invoke ( _content.RawData );

			// The dialog is closed through navigation using its own GameObject.
			Game.Navigation.Back ( gameObject );
		}

		public void Show( ValuePackContent content, ValuePackData data ) {
			UpdateContent ( content, data );
			Show ();
		}

		public override void Show() {
			OnShowStart ();

			RectTransform trans = transform as RectTransform;
			trans.sizeDelta = new Vector2 ( trans.sizeDelta.x, height );

			trans.DOKill ();

			trans.localScale = new Vector2 ( 0.2f, 0.2f );
			trans.DOScale ( Vector2.one, 0.5f ).SetEase ( Ease.OutBack ).OnComplete ( OnShowEnd );
		}

		protected override void OnShowStart() {
			base.OnShowStart ();

			// A new countdown starts on every show and reads _content, so UpdateContent has to run
			// first.
			StartCoroutine ( UpdateTime () );
		}

		public override void Hide() {
			OnHideStart ();

			RectTransform trans = transform as RectTransform;

			trans.DOScale ( new Vector2 ( 0.2f, 0.2f ), 0.5f ).SetDelay ( 0 ).SetEase ( Ease.InBack ).OnComplete ( OnHideEnd );
		}

		protected override void OnHideEnd() {
			Destroy ( _content.gameObject );
			_content = null;

			base.OnHideEnd ();
		}
	}
}
