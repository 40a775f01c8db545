/*
 * Base for dialogs that open by tweening their height from 62 to a target size and close by
 * tweening back, tracking CLOSED, OPENING, OPENED and CLOSING states. Show and Hide call the
 * OnShowStart and OnHideStart hooks first, then OnShowEnd or OnHideEnd when the tween completes;
 * subclasses override these to change the animation. A dialog joins the global navigation list
 * when it opens and leaves it when it closes, and the navigation back event is what actually calls
 * Hide. The DialogCanvas supplies the shade and the dialog camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public abstract class DialogView : UIBehaviour
{
	[SerializeField]
	public bool useDialogCamera;

	[SerializeField]
	public bool disableUICamera;

	[SerializeField]
	public bool hideOnClose;

	[SerializeField]
	protected bool useShade = true;

	[SerializeField]
	protected DialogCanvas dialogCanvas;

	protected RectTransform rectTransform;

	protected DialogState state = DialogState.CLOSED;

	protected override void Awake()
	{
		rectTransform = transform as RectTransform;
		(transform as RectTransform).anchoredPosition = Vector2.zero;

		// Starts inactive; OnShowStart reactivates it.
		gameObject.SetActive(false);

		dialogCanvas.OnShadeClick.AddListener(_OnShadeClick);

		DriftwoodIsland.Game.Navigation.onBack.AddListener(OnNavigation);
	}

	private void _OnShadeClick()
	{
		if (gameObject.activeSelf)
			OnShadeClick();
	}

	protected virtual void OnShadeClick()
	{
		// Shade clicks during OPENING or CLOSING are ignored.
		if (state == DialogState.OPENED)
		{
			DriftwoodIsland.Game.Navigation.Back(gameObject);
		}
	}

	protected virtual void OnNavigation(GameObject view)
	{
		// onBack reaches every dialog, so each one hides only when it is the target.
		if (view == gameObject)
		{
			Hide();
		}
	}

	protected virtual void OnBackButtonClick()
	{
			DriftwoodIsland.Game.Navigation.Back(gameObject);
	}

	public virtual void PlayButtonClickSound()
	{
		AudioController.Play("button_click");
	}

	// SHOW

	public virtual void Show()
	{
		OnShowStart();

		RectTransform rt = transform as RectTransform;
		// Kills any running tween and resets to the collapsed 62 height, so each Show replays the
		// full grow.
		rt.DOKill();
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, 62.0f);
		rt.DOSizeDelta(new Vector2(rt.sizeDelta.x, 430.0f), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);	
	}

	// HIDE

	public virtual void Hide()
	{
		OnHideStart();

		RectTransform rt = transform as RectTransform;
		rt.DOSizeDelta(new Vector2(rt.sizeDelta.x, 62.0f), 0.5f).SetDelay(0.0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
	}

	public bool IsVisible { get { return state != DialogState.CLOSED; } }

	// SHOW

	protected virtual void OnShowStart()
	{
		DriftwoodIsland.Game.Navigation.Add(gameObject);

		state = DialogState.OPENING;

		if (useShade)
		{
			dialogCanvas.ShadeShow(0.0f);
		}

		gameObject.SetActive(true);
	}

	protected virtual void OnShowEnd()
	{
		state = DialogState.OPENED;

		if (useDialogCamera)
		{
			dialogCanvas.SetDialogCamera(true, disableUICamera);
		}
	}

	// HIDE

	protected virtual void OnHideStart()
	{
		DriftwoodIsland.Game.Navigation.Remove(gameObject);

		state = DialogState.CLOSING;

		// Keeps the dialog camera during the close only when the dialog uses it and hideOnClose is
		// false; OnHideEnd turns it off.
		dialogCanvas.SetDialogCamera(!hideOnClose && useDialogCamera, disableUICamera);
		dialogCanvas.ShadeHide();
	}

	protected virtual void OnHideEnd()
	{
		dialogCanvas.SetDialogCamera(false, disableUICamera);

		state = DialogState.CLOSED;
		dialogCanvas.UpdateVisibility();
		gameObject.SetActive(false);
	}
}
