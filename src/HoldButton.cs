/*
 * Turns pointer down, up and click on this object into separate UnityEvents and tracks whether the
 * pointer is held, so listeners can tell a press from its release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(Image))]
public class HoldButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerClickHandler, IPointerUpHandler
{
	/// <summary>
	/// True from pointer down until pointer up.
	/// </summary>
	private bool isPressed;
	public bool IsPressed
	{
		get { return isPressed; }
	}

	public UnityEvent onClick = new UnityEvent();
	public UnityEvent onDown = new UnityEvent();
	public UnityEvent onUp = new UnityEvent();

	public void OnPointerDown(PointerEventData eventData)
	{
		isPressed = true;
		onDown.Invoke();
	}
	public void OnPointerUp(PointerEventData eventData)
	{	
		isPressed = false;
		onUp.Invoke();
	}
	public void OnPointerClick(PointerEventData eventData)
	{
		onClick.Invoke();
	}

}
