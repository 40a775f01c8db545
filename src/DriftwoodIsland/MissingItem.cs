/*
 * Shows one missing price item: its icon at the sprite's native size and its amount as a positive
 * whole number. Init clears both modifiers, so priceModifier must be assigned after Init and
 * before Refresh, which is the order MissingView uses.
 */
namespace DriftwoodIsland
{
  using UnityEngine;
  using UnityEngine.UI;

  using TMPro;

  using DriftwoodIsland.Data;
  using OblaVan;

  public class MissingItem : BasicView
  {
    public Image                image;
    public TextMeshProUGUI      text;
    public ItemModifier         itemModifier;
    public ItemModifier         priceModifier;

    public override void Init()
    {
      base.Init();

      this.itemModifier  = null;
      this.priceModifier = null;
    }

    public override void Refresh()
    {
      base.Refresh();

      // Nothing is drawn unless priceModifier is set; itemModifier is not read here.
      if (this.priceModifier != null) {
        this.image.overrideSprite = Collection.GetIcon<Item>(this.priceModifier.Item);
				DisplayUtil.SetNativeSizeFromSprite(this.image, this.image.overrideSprite);
				// Costs may be negative; for example, -12.7 becomes 12.7 and is then truncated to
				// 12.
				this.text.text = ((int)Mathf.Abs(priceModifier.Current)).ToString();
      }
    }

    public override void Clear() {
      base.Clear();
    }
  }
}
