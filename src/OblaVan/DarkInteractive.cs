/*
 * Forwards pointer-down events on this object to the onDown callback, if one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace OblaVan
{
	public class DarkInteractive : MonoBehaviour, IPointerDownHandler
	{
		internal UnityAction<PointerEventData> onDown;

		public void OnPointerDown(PointerEventData eventData)
		{
			onDown?.Invoke(eventData);
		}
	}
}
