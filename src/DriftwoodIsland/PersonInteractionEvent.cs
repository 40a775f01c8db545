using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
	/// <summary>
	/// A finger went down, moved, went up or changed person on a person card of the PeopleView.
	/// </summary>
	public class PersonInteractionEvent : UnityEvent<PointerEventData, PersonView>
	{
	}
}
