/*
 * Shows the dialog listing what is missing for a purchase, plus a button to buy it. Awake stores
 * the single static instance. Show(info) subscribes to MissingManager.OnChange and builds one
 * pooled MissingItem per price. Each change then rebuilds the list, or closes the dialog when
 * buying is no longer possible. Purchase hands the current info back to MissingManager, and Hide
 * unsubscribes.
 */
using PathologicalGames;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland;

public class MissingView : DialogView
{
  public static MissingView              instance;

  public RectTransform                   itemsContainter;
  public TextMeshProUGUI                 buttonText;
  public Image                           buttonImage;
  public Sprite                          buyGemsSprite;
  public Sprite                          payButtonSprite;

  private MissingInfo                    _currentInfo;
  private List<MissingItem>              viewList = new List<MissingItem>();

  protected override void Awake()
  {
    base.Awake();
    instance = this;
  }

  public override void Show()
  {
    base.Show();
  }
  
  public void Show (MissingInfo info)
  {
		// When the info cannot be bought, the dialog never opens, and its callback is not used
		// here.
		if (!info.canBuy) {
			return;
		}
    // The dialog camera is used while the explore or build view is open.
    this.useDialogCamera = Game.ExploreView.IsOpen || Game.BuildView.IsOpen;
    this.dialogCanvas.SetDialogCamera(this.useDialogCamera, this.disableUICamera);
    // Removing before adding keeps repeated Show calls from subscribing twice.
    MissingManager.instance.OnChange.RemoveListener(OnChange);
    MissingManager.instance.OnChange.AddListener(OnChange);
    _currentInfo = info;
    Show ();
    AddItems (_currentInfo);
  }

  void OnChange (MissingInfo info)
  {
    _currentInfo = info;
		// The newest info is kept even when it closes the dialog.
		if (!info.canBuy) {
			Hide ();
			return;
		}

    Log.log(this, info.canBuy);
    Log.log(this, info.buyGems);
    AddItems (_currentInfo);
  }

  public void Purchase ()
  {
    MissingManager.instance.Purchase (_currentInfo);
  }

  public override void Hide ()
  {
    MissingManager.instance.OnChange.RemoveListener(OnChange);
    base.Hide ();
  }

  protected override void OnHideEnd ()
  {
    base.OnHideEnd ();
  }

  private void AddItems (MissingInfo info)
  {
    // The list is rebuilt from scratch on every call.
    ClearItems ();

    for (int i = 0; i < info.prices.Count; i++) {
      var item = info.prices [i];

      var itemViewGo = PoolManager.Pools["views"].Spawn ("MissingItem", itemsContainter).GetComponent<MissingItem>();
      itemViewGo.Init ();
			// Set between Init, which clears it, and Refresh, which reads it.
			itemViewGo.priceModifier = item;
      itemViewGo.Refresh ();

      viewList.Add (itemViewGo);
    }

		string buttonTextString = null;
		// Gem purchases use the gem sprite and a localized label. Otherwise the label shows the
		// total plus an inline TextMeshPro sprite tag, e.g. a sum of -50 shows "50" followed by
		// the item's icon.
		if (info.buyGems) {
      this.buttonImage.overrideSprite = this.buyGemsSprite;
			buttonTextString = Localization.Get(206);
		} else {
      this.buttonImage.overrideSprite = this.payButtonSprite;
			buttonTextString = string.Format("{0}<i><b><sprite name={1}></b></i>", (int)Mathf.Abs(info.sum.Current), info.sum.Item.IconInfo.IconId);
		}

	  this.buttonText.text = buttonTextString;
  }

  private void ClearItems ()
  {
    if (viewList.Count == 0) {
      return;
    }

    // Iterating backwards keeps RemoveAt from shifting entries that have not been visited yet.
    for (int i = viewList.Count - 1; i >= 0; i--) {
      MissingItem view = viewList [i];

      PoolManager.Pools["views"].Despawn (view.transform);

      viewList.RemoveAt (i);
    }
  }
}
