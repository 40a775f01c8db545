
/*
 * Shows a Part model's icon at the sprite's pixel size and its current amount; Refresh stops after
 * the base refresh when no model is set.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
  public class PartView : ContainerView<Part>
  {
    [SerializeField]
    protected Image icon;
    [SerializeField]
    protected TextMeshProUGUI amountText;

    public override void Refresh() {
      base.Refresh();

      if (model == null) {
        return;
      }

      icon.sprite = Collection.GetIcon<Part>(model);
      icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);

      amountText.text = model.Amount.Current.ToString();
    }
  }
}
