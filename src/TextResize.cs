/*
 * Once at Start, scales the sibling TextMeshPro font size by Game.viewScaleCorrection, so 8
 * becomes 12 at 1.5.
 */
using UnityEngine;
using TMPro;
using DriftwoodIsland;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextResize : MonoBehaviour {
	[SerializeField] private float fontSize = 8f;

	void Start() {
		GetComponent<TextMeshProUGUI>().fontSize = (fontSize * Game.viewScaleCorrection);
	}
}
