using UnityEngine;
using TMPro;
using DG.Tweening;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// Handle of the labor dial: the icon of the selected station, its worker count (from the
	/// horizontal handle) and a title that slides in while a card is dragged.
	/// </summary>
	public class LaborHandleView : HorizontalHandleView<Labor>
	{
		[SerializeField]
		private TextMeshProUGUI handleTitle = null;

		public override void Init ()
		{
			base.Init ();

			if (handleTitle != null) {
				// Starts hidden at 15, where HideHandleTitle puts it back.
				handleTitle.rectTransform.anchoredPosition = new Vector2 (0, 15f);
				handleTitle.gameObject.SetActive (false);
			}
		}

		public void ShowHandleTitle ()
		{
			if (handleTitle == null) {
				return;
			}
			handleTitle.gameObject.SetActive (true);
			handleTitle.rectTransform.DOKill ();
			handleTitle.rectTransform.DOAnchorPosY (-2f, 0.3f).SetDelay (0.7f).SetEase (Ease.OutBack);
		}

		public void HideHandleTitle ()
		{
			if (handleTitle == null) {
				return;
			}
			handleTitle.rectTransform.DOKill ();
			// Deactivated only when the slide out has ended.
			handleTitle.rectTransform.DOAnchorPosY (15f, 0.3f).SetEase (Ease.InBack).OnComplete (() => {
				handleTitle.gameObject.SetActive (false);
			});
		}

		public override void OnModelChange ()
		{
			base.OnModelChange ();
			if (model == null) {
				return;
			}
			icon.sprite = iconShadow.sprite = Collection.GetIcon<Labor> (model);
			DisplayUtil.SetNativeSizeFromSprite (iconShadow, iconShadow.sprite);
			DisplayUtil.SetNativeSizeFromSprite (icon, icon.sprite);
		}
	}
}
