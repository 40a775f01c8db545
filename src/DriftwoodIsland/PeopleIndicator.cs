/*
 * Shows a compact indicator of "current/count" with left and right arrows. Its buttons forward
 * clicks to public UnityEvents. Set stores the position and count, and Refresh shows the indicator
 * when the count is positive or hides it otherwise, using tweened width and scale changes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using TMPro;
using OblaVan;

namespace DriftwoodIsland
{
	public class PeopleIndicator : BasicView
	{
		protected string textStr;
		[SerializeField]
		protected TextMeshProUGUI peopleCountText;
		[SerializeField]
		protected RectTransform leftArrow, rightArrow;
		[SerializeField]
		protected Button left, right;
		[SerializeField]
		protected RectTransform rectTransform;

		public UnityEvent OnNavigateLeft = new UnityEvent ();
		public UnityEvent OnNavigateRight = new UnityEvent ();

		protected override void Awake ()
		{
			base.Awake ();

			// Clicks are forwarded to the public events so listeners can subscribe without
			// touching the buttons. The indicator starts hidden.
			left.onClick.AddListener (OnNavigateLeft.Invoke);
			right.onClick.AddListener (OnNavigateRight.Invoke);
			Hide ();
		}

		private int _current;
		private int _count;
		public void Set(int current, int count) {
			_current = current;
			_count = count;
			Refresh ();
		}
		public override void Refresh () {
			// Killing running tweens first stops a show or hide that is still in progress from
			// fighting the new one.
			rectTransform.DOKill (false);
			leftArrow.DOKill (false);
			rightArrow.DOKill (false);

			if(_count > 0){
				Show ();
			}
			else{
				Hide ();
			}


			// textStr is only rebuilt in Show, so a hidden indicator keeps its last text.
			peopleCountText.text = textStr;
		}
		private void Show()
		{
			// The index is shown one-based; for example, current 0 with a count of 3 reads "1/3".
			textStr = string.Format ("{0}/{1}", _current+1, _count);

			// Showing tweens the width to 46 and scales the text and arrows up to 1. Hiding tweens
			// the width to 86 and scales them down to 0.
			rectTransform.DOSizeDelta (new Vector2 (46, rectTransform.sizeDelta.y), 0.4f).SetEase (Ease.OutQuad);
			peopleCountText.rectTransform.DOScale (1, 0.2f).SetEase (Ease.InQuad);
			leftArrow.DOScale (1, 0.2f).SetEase (Ease.InQuad);
			rightArrow.DOScale (1, 0.2f).SetEase (Ease.InQuad);
		}
		private void Hide()	
		{			
			rectTransform.DOSizeDelta (new Vector2 (86, rectTransform.sizeDelta.y), 0.4f).SetEase (Ease.OutQuad);
			peopleCountText.rectTransform.DOScale (0, 0.2f).SetEase (Ease.InQuad);
			leftArrow.DOScale (0, 0.2f).SetEase (Ease.InQuad);
			rightArrow.DOScale (0, 0.2f).SetEase (Ease.InQuad);
		}
	}
}
