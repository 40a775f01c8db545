/*
 * Shows one cost entry of an ItemAmount. The entry is hidden once the amount is paid (IsFull), and
 * otherwise shows an icon and a signed change value based on whether the item held covers the
 * cost. Setting ItemAmount refreshes at once, and Highlight pulses the container only for an
 * unaffordable, unpaid cost.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;

namespace DriftwoodIsland
{
  public class ResourceCostView : ChangableStatView
  {
    protected ItemAmount itemAmount;

    [SerializeField]
    protected RectTransform container;

    public ItemAmount ItemAmount {
      set { 
        itemAmount = value;
        Refresh();
      }
    }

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

      if (IsAvailable(itemAmount) && !IsPayed(itemAmount)) {
        // The change is positive when affordable and negative when not, and the unaffordable icon
        // uses the "_bp" id variant.
        change = itemAmount.Max;
        iconImage.sprite = Collection.GetIcon<string>(itemAmount.Item.IconInfo.IconId);
      } else if (!IsAvailable(itemAmount) && !IsPayed(itemAmount)) {
        change = -itemAmount.Max;
        iconImage.sprite = Collection.GetIcon<string>(itemAmount.Item.IconInfo.IconId + "_bp");
      } else if (IsPayed(itemAmount) && gameObject.activeSelf) {
        gameObject.SetActive(false);
      }

      DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
    }

    public void Highlight() {
      if (!IsAvailable(itemAmount) && !IsPayed(itemAmount) && !DOTween.IsTweening(container)) {
        // The IsTweening check keeps repeated calls from stacking punches while one is still
        // playing.
        container.DOPunchScale(new Vector3(0.5f, 0.5f, 1f), 0.5f, 1, 0f).SetEase(Ease.InOutQuart);
      }
    }

    protected bool IsAvailable(ItemAmount itemAmount) {
      // For example, a cost of 5 with 7 held is available, and with 4 held it is not.
      return itemAmount.Max <= itemAmount.Item.Amount.Current;
    }

    protected bool IsPayed(ItemAmount itemAmount) {
      return itemAmount.IsFull();
    }
  }
}
