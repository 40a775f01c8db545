/*
 * Works like ResourceCostView but uses the "_min" and "_min_bp" icon ids. The base Refresh runs
 * first, so its sprite and sizing are applied and then overwritten here with the small variants.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;

namespace DriftwoodIsland
{
  public class ResourceCostViewSmall : ResourceCostView
  {
    public override void Refresh() {
      base.Refresh();

      if (itemAmount.IsFull() && gameObject.activeSelf) {
        gameObject.SetActive(false);
        return;
      }
      if (!itemAmount.IsFull() && !gameObject.activeSelf) {
        gameObject.SetActive(true);
      }
      if (!itemAmount.IsFull() && !gameObject.activeSelf) {
        gameObject.SetActive(true);
      }

      // The same affordability test as the base class picks between the two small icon variants.
      if (IsAvailable(itemAmount) && !IsPayed(itemAmount)) {
        change = itemAmount.Max;
        iconImage.sprite = Collection.GetIcon<string>(itemAmount.Item.IconInfo.IconId + "_min");
      } else if (!IsAvailable(itemAmount) && !IsPayed(itemAmount)) {
        change = -itemAmount.Max;
        iconImage.sprite = Collection.GetIcon<string>(itemAmount.Item.IconInfo.IconId + "_min_bp");
      } else if (IsPayed(itemAmount) && gameObject.activeSelf) {
        gameObject.SetActive(false);
      }

      DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
    }
  }
}
