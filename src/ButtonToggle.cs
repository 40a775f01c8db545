/*
 * Implements a two-state toggle button. The bool m_IsOn drives the label text and cross-fades
 * between an "on" graphic and an "off" graphic. Clicks and submit events flip the state through
 * InternalToggle, which goes through isOn to Set. Set updates the text, plays the fade and raises
 * onValueChanged. The canvas-element callbacks are left empty.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(RectTransform))]
public class ButtonToggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
{
	[SerializeField]
    private TextMeshProUGUI buttonText;
	public Graphic graphic;
	public Graphic graphicOff;
	[SerializeField]
	private string text;
	[SerializeField]
	private string textOff;

	[Serializable]
	public class ToggleEvent : UnityEvent<bool>
	{}

	public enum ToggleTransition
	{
		None,
		Fade
	}

	[SerializeField]
	private bool m_IsOn;

	public ToggleTransition toggleTransition = ToggleTransition.Fade;
	public ToggleEvent onValueChanged = new ToggleEvent();


	protected ButtonToggle()
	{}

	public virtual void Rebuild(CanvasUpdate executing)
	{
	}

	public virtual void LayoutComplete()
	{
	}

	public virtual void GraphicUpdateComplete()
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		PlayEffect(true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void OnDidApplyAnimationProperties()
	{
		// Check if isOn has been changed by the animation.
		// Unfortunately there is no way to check if we don't have a graphic.
		if (graphic != null)
		{
			// The on graphic's current alpha is read as the state an animation applied; any
			// non-zero alpha counts as on.
			bool oldValue = !Mathf.Approximately(graphic.canvasRenderer.GetColor().a, 0);
			if (m_IsOn != oldValue)
			{
				m_IsOn = oldValue;
				Set(!oldValue);
			}
		}

		base.OnDidApplyAnimationProperties();
	}

	public bool isOn
	{
		get { return m_IsOn; }
		set { Set(value); }
	}

	void Set(bool value)
	{
		Set(value, true);
	}

	void Set(bool value, bool sendCallback)
	{
		// Setting the current value does nothing, so a repeated value triggers no fade and no
		// callback.
		if (m_IsOn == value)
			return;

		m_IsOn = value;
		// The label is rewritten only when a label and both strings are present; SetText uses the
		// same rule.
		if (buttonText != null && text != null && textOff != null)
        {
			buttonText.text = m_IsOn ? text : textOff;
		}

		// Always play the transition
		PlayEffect(toggleTransition == ToggleTransition.None);

		// Callers that pass false change the state and visuals without notifying listeners.
		if (sendCallback)
			onValueChanged.Invoke(m_IsOn);
	}

    public void SetText(string ON, string OFF)
    {
		text = ON;
		textOff = OFF;
		if (buttonText != null && text != null && textOff != null)
		{
			buttonText.text = m_IsOn ? text : textOff;
		}
	}

	private void PlayEffect(bool instant)
	{
		if (graphic == null)
			return;

		// The two graphics fade in opposite directions over 0.1 seconds, or jump at once when
		// instant; graphicOff is used without a null check, so it must be assigned whenever
		// graphic is.
		graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
		graphicOff.CrossFadeAlpha(m_IsOn ? 0f : 1f, instant ? 0f : 0.1f, true);
	}

	protected override void Start()
	{
		// Snaps the graphics to the serialized state without a fade, as OnEnable does.
		PlayEffect(true);
	}

	private void InternalToggle()
	{
		// Inactive or non-interactable toggles ignore input.
		if (!IsActive() || !IsInteractable())
			return;

		isOn = !isOn;
	}

	/// <summary>
	/// React to clicks.
	/// </summary>
	public virtual void OnPointerClick(PointerEventData eventData)
	{
		// Only the left mouse button toggles.
		if (eventData.button != PointerEventData.InputButton.Left)
			return;

		InternalToggle();
	}

	/// <summary>
	/// React to submit events.
	/// </summary>
	public virtual void OnSubmit(BaseEventData eventData)
	{
		InternalToggle();
	}

	Transform ICanvasElement.transform
	{
		get { return transform; }
	}
}
