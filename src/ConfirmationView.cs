/*
 * Shows a yes/no confirmation whose text re-reads a price from a delegate every second. The
 * caller's callback gets true on OK and false on cancel, on a shade click, or when the price loop
 * ends. The callback is nulled after its first call and on hide, so it fires at most once per
 * Show.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using System.Collections;
using DriftwoodIsland;

public class ConfirmationView : DialogView {
	[SerializeField] TextMeshProUGUI textDescription;
	public static ConfirmationView instance;

	UnityAction<bool> callback;
	/// <summary>
	/// Cached and reused on every loop pass instead of allocating a new wait each second.
	/// </summary>
	WaitForSeconds _wait = new WaitForSeconds(1f);

	public delegate int ConfirmationUpdatePriceDelegate();

	protected override void Awake() {
		instance = this;
		base.Awake();
	}

	public void Show(UnityAction<bool> CALLBACK, ConfirmationUpdatePriceDelegate UPDATE_PRICE) {
		useDialogCamera = Game.ExploreView.IsOpen || Game.BuildView.IsOpen;
		dialogCanvas.SetDialogCamera(useDialogCamera, disableUICamera);

		callback = CALLBACK;
		Show();

		// Stopping all coroutines first leaves only one price loop running.
		StopAllCoroutines();
		StartCoroutine(UpdatePrice(UPDATE_PRICE));
	}

	private IEnumerator UpdatePrice(ConfirmationUpdatePriceDelegate CALL) {
		// Pre-decrement from 60 runs the body 59 times, about 59 seconds, and then the dialog
		// cancels itself. An exception from the delegate ends the loop early and also cancels.
		int cnt = 60;
		while (--cnt > 0) {
			try {
				int price = CALL();
				textDescription.text = string.Format(Localization.Get(332), string.Format("<nobr>{0}<i><sprite name=geS></i></nobr>", price));
			} catch {
				break;
			}

			yield return _wait;
		}

		OnClickCancel();
	}


	public override void Show() {
		OnShowStart();

		RectTransform trans = transform as RectTransform;

		trans.DOKill();
		trans.sizeDelta = new Vector2(trans.sizeDelta.x, 62);
		trans.DOSizeDelta(new Vector2(trans.sizeDelta.x, 200), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
	}

	protected override void OnShadeClick() {
		OnClickCancel();
	}

	public void OnClickOk() {
		if (callback != null) {
			callback(true);
			callback = null;
		}

		Hide();
	}

	public void OnClickCancel() {
		if (callback != null) {
			callback(false);
			callback = null;
		}

		Hide();
	}

	protected override void OnShowStart() {
		base.OnShowStart();
	}

	protected override void OnShowEnd() {
		base.OnShowEnd();
	}

	protected override void OnHideStart() {
		StopAllCoroutines();

		callback = null;
		base.OnHideStart();
	}

	protected override void OnHideEnd() {
		callback = null;
		base.OnHideEnd();
	}
}
