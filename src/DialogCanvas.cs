/*
 * Manages the dialog canvas. It chooses which camera renders dialogs, fades a shade behind them
 * and forwards shade clicks through OnShadeClick. Each frame it turns on a click-blocking graphic
 * while the logbook or fight view is active. SetDialogCamera stores its flags so UpdateVisibility
 * can apply them again later.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DriftwoodIsland;
using DG.Tweening;
using UnityEngine.Events;
using OblaVan;

[RequireComponent (typeof (Canvas))]
public class DialogCanvas : UIBehaviour {
	[HideInInspector] public UnityEvent OnShadeClick = new UnityEvent();

	[SerializeField] public Camera dialogCamera;
	[SerializeField] Image shade;
	[SerializeField] [Range(0, 1)] float shadeOpacity = 0.45f;
	[SerializeField] EmptyGraphic clickPreventer;

	Canvas canvas;

	bool _enabled;
	bool _disableMainCamera;

	protected override void Awake() {
		shade.color = Color.clear;
		shade.gameObject.SetActive(false);

		canvas = GetComponent<Canvas>();
	}

	public void UpdateVisibility() {
		SetDialogCamera(_enabled, _disableMainCamera);
	}

	public void SetDialogCamera(bool ENABLE, bool DISABLE_UI_CAMERA) {
		_enabled = ENABLE;
		_disableMainCamera = DISABLE_UI_CAMERA;

		Camera uiCamera = Game.Instance.CurrentCamera;
		// The UI camera is turned off only when the dialog camera is requested and disabling was
		// also asked for.
		uiCamera.enabled = !(DISABLE_UI_CAMERA && ENABLE);
		dialogCamera.enabled = ENABLE || Game.BuildView.IsOpen;  //The build view uses one camera for both presentation and menus

		// The canvas renders with the dialog camera whenever it is enabled, and otherwise with the
		// current UI camera.
		canvas.worldCamera = dialogCamera.enabled ? dialogCamera : uiCamera;
	}

	public void OnShadeClicked() {
		OnShadeClick.Invoke();
	}

	public void ShadeShow(float DELAY = 0f) {
		shade.DOKill();
		shade.DOFade(shadeOpacity, 0.5f).SetDelay(DELAY);
		shade.gameObject.SetActive(true);
		Log.log(this, "shade show");
	}

	public void ShadeHide() {
		shade.DOKill();
		// The shade is deactivated only after its fade-out completes; DOKill stops a fade still
		// running in the other direction.
		shade.DOFade(0f, 0.5f).OnComplete(delegate {
			shade.gameObject.SetActive(false);
		});
		Log.log(this, "shade hide");
	}

	private void Update() {
		// "Disable" dialog raycaster target if sub dialog is open.
		bool LOGBOOK_OPEN = LogbookView.instance.gameObject.activeSelf;
		bool COMBAT_OPEN = FightView.instance.gameObject.activeSelf;
		bool PREVENT = LOGBOOK_OPEN || COMBAT_OPEN;
		// Comparing first avoids calling SetActive every frame.
		if (clickPreventer.gameObject.activeSelf != PREVENT) {
			clickPreventer.gameObject.SetActive(PREVENT);
		}
	}
}
