
/*
 * Shows an ItemModifier as a card with an amount and rarity-coloured corner frames. Setting Rarity
 * stores the value and at once re-skins the four corner images. The top-right corner takes the big
 * sprite of the matching tier, and the other three take the small one. A rarity other than common,
 * rare or epic leaves the previous sprites in place. Refresh shows the model's current value
 * rounded down, so 3.9 displays as "3".
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


using DG.Tweening;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland
{
  public class EssenceItemView : ContainerView<ItemModifier>
  {
    [Header("Corners")]
    [SerializeField]
    private Image cornerTR;
    [SerializeField]
    private Image cornerBR;
    [SerializeField]
    private Image cornerBL;
    [SerializeField]
    private Image cornerTL;
    [Space]
    [SerializeField]
    private Sprite cornerEpicBig;
    [SerializeField]
    private Sprite cornerRareBig;
    [SerializeField]
    private Sprite cornerCommonBig;
    [SerializeField]
    private Sprite cornerEpicSmall;
    [SerializeField]
    private Sprite cornerRareSmall;
    [SerializeField]
    private Sprite cornerCommonSmall;

    [Header("Text")]
    [SerializeField]
    private TextMeshProUGUI amountText;

    /// <summary>
    /// The rarity type.
    /// </summary>
    protected RarityType rarity;
    public RarityType Rarity {
      get { return rarity; }
      set {
        rarity = value;
        RefreshCorners();
      }
    }

    /// <summary>
    /// overrideSprite is used, so each Image keeps its assigned sprite underneath and only the
    /// displayed one changes.
    /// </summary>
    public void RefreshCorners() {
      switch(Rarity) {
      case RarityType.RARITY_COMMON:
        cornerTR.overrideSprite = cornerCommonBig;
        cornerBR.overrideSprite = cornerCommonSmall;
        cornerBL.overrideSprite = cornerCommonSmall;
        cornerTL.overrideSprite = cornerCommonSmall;
        break;
      case RarityType.RARITY_RARE:
        cornerTR.overrideSprite = cornerRareBig;
        cornerBR.overrideSprite = cornerRareSmall;
        cornerBL.overrideSprite = cornerRareSmall;
        cornerTL.overrideSprite = cornerRareSmall;
        break;
      case RarityType.RARITY_EPIC:
        cornerTR.overrideSprite = cornerEpicBig;
        cornerBR.overrideSprite = cornerEpicSmall;
        cornerBL.overrideSprite = cornerEpicSmall;
        cornerTL.overrideSprite = cornerEpicSmall;
        break;
      }
    }

    public override void Refresh() {
      base.Refresh();
      int amount = Mathf.FloorToInt(model.Current);
      amountText.text = amount.ToString();
    }
  }
}
