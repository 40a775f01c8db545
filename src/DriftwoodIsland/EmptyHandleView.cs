/*
 * Caches its own RectTransform on Awake and exposes it, along with a text field, for other code to
 * fill.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

using DriftwoodIsland.Data;
using PathologicalGames;

namespace DriftwoodIsland {
  public class EmptyHandleView : UIBehaviour {

    public RectTransform rectTransform;
    public TextMeshProUGUI textfield;

    protected override void Awake() {
      base.Awake();
      rectTransform = transform as RectTransform;
    }
  }
}
