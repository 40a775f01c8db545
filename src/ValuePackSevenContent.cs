/*
 * Shows a pack's gem gain by copying shopCostGain.gainValue straight into its one text field;
 * OnDestroy is overridden to do nothing.
 */
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackSevenContent : ValuePackContent<ValuePackSevenData> {

  [SerializeField]
  [Header("Gems")]
  private TextMeshProUGUI gemAmountText;

  private DriftwoodIsland.CharacterView characterView;

  public override void UpdateContent(ValuePackData data) {
    base.UpdateContent(data);

    gemAmountText.text = _data.shopCostGain.gainValue;
  }

  public override void OnDestroy() {
    
  }
}
