/*
 * Adds an icon image, a people container and a name text field to BasicLocationView for location
 * views shown in a dial.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
 
namespace DriftwoodIsland
{
	using Data;
 
	// --- VIEW ---
	public class DialLocationView<T> : BasicLocationView<T> where T : Location {
		[SerializeField] protected Image icon;
		[SerializeField] protected RectTransform people;
       
		[SerializeField] protected TextMeshProUGUI nameTxt;
	}
}
