/*
 * Shows one build in a horizontal handle: amount progress, countdown, rush button, icon, parts,
 * and the item costs still to pay, switching to a medal once the amount is full. Init adds each
 * stat view to mainStats once and re-inits them on every call. Refresh pushes model data into
 * those views and then rebuilds the cost rows through UpdateResources, while Update resets the
 * timer every frame while a model is bound. The handle title slides in and out with DOTween
 * tweens. Init must run before Refresh, Update or UpdateResources, because they use the views it
 * creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using Logic = DriftwoodIsland.Logic;
using DG.Tweening;
using UnityEngine.Events;

namespace DriftwoodIsland {
  public class BuildHandleView : HorizontalHandleView<DriftwoodIsland.Data.Build> {

    [SerializeField]
    protected LocationPartsView locationPartsView;

    [SerializeField]
    protected RectTransform medal;

    [SerializeField]
    protected RectTransform statsRectTransform;

    [SerializeField]
    private TextMeshProUGUI handleTitle;

    /// <summary>
    /// Created in Init rather than assigned in the inspector.
    /// </summary>
    protected AmountStatView amountView;
    protected TimeStatView timeStatView;
    private CostTitleStatView title;

    public override void Init() {
      base.Init();

      // The null checks keep a repeated Init from adding duplicate stat views to mainStats.
      if (amountView == null) {
        amountView = mainStats.Add<AmountStatView>();
        amountView.CanAnimate = true;
        amountView.ShowCurrent = true;
        amountView.ShowMax = true;
        amountView.ShowSign = false;
        amountView.useDoneWhenFull = true;
      }

      if (timeStatView == null) {
        timeStatView = mainStats.Add<TimeStatView>();
      }

      if (rushButton == null) {
        rushButton = mainStats.Add<RushStatView>();
      }

      // Guarded like the others, so a repeated Init reuses the cost title already added.
      if (title == null) {
        title = mainStats.Add<CostTitleStatView>();
      }
      // Hidden until UpdateResources decides how many cost rows there are.
      title.gameObject.SetActive(false);

      // Re-initialised on every Init, whether the views were just added or reused.
      amountView.Init();
      timeStatView.Init();
      rushButton.Init();

      if(handleTitle != null) {
        // Starts at the hidden Y of -15, the same position HideHandleTitle slides back to.
        handleTitle.rectTransform.anchoredPosition = new Vector2(0, -15);
        handleTitle.gameObject.SetActive(false);
      }
    }

    public void ShowHandleTitle() {
      if(handleTitle == null) {
        return;
      }

      handleTitle.gameObject.SetActive(true);

      // Stopping any running show or hide tween keeps two tweens from fighting over the Y
      // position.
      handleTitle.rectTransform.DOKill();
      // Waits 0.7s, then rises to Y 2 over 0.3s with an overshoot.
      handleTitle.rectTransform
      .DOAnchorPosY(2f, 0.3f)
      .SetDelay(0.7f)
      .SetEase(Ease.OutBack);
    }

    public void HideHandleTitle() {
      if(handleTitle == null) {
        return;
      }

      handleTitle.rectTransform.DOKill();
      // The title is deactivated only when the slide-down finishes; if ShowHandleTitle kills this
      // tween first, OnComplete never runs and the title stays visible.
      handleTitle.rectTransform
      .DOAnchorPosY(-15f, 0.3f)
      .SetEase(Ease.InBack)
      .OnComplete(() => {
        handleTitle.gameObject.SetActive(false);
      });
    }

    public override void Refresh() {
      if (model == null) {
        return;
      }
      base.Refresh();

      amountView.Amount = model.Amount;
      amountView.IconSprite = Game.BuildView.IconSprite;
      amountView.FullSprite = Game.BuildView.FullSprite;

      // The icon and its shadow share the same sprite, then each is sized to that sprite.
      Image r = iconShadow;
      Sprite s = Data.Collection.GetIcon<DriftwoodIsland.Data.Build>(model);
      icon.sprite = s;
      r.sprite = s;

      DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
      DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);

      timeStatView.SetTime(
        model.ProjectedCountdown(),
        model.ProjectedDuration(),
        Data.Collection.GameData.World.TimeMashineEffect.IsActive()
      );
      timeStatView.FullSprite = Game.BuildView.FullSprite;

      locationPartsView.Parts = model.Parts;

      // A full amount hides the stats and shows the medal and shadow, and the else branch does the
      // reverse; the activeSelf checks skip redundant SetActive calls.
      if(model.Amount.IsFull()) {
        if (statsRectTransform.gameObject.activeSelf) {
          statsRectTransform.gameObject.SetActive(false);
        }
        if (medal.gameObject.activeSelf == false) {
          medal.gameObject.SetActive(true);
        }
        if (iconShadow.gameObject.activeSelf == false) {
          iconShadow.gameObject.SetActive(true);
        }
      } else {
        if (statsRectTransform.gameObject.activeSelf == false) {
          statsRectTransform.gameObject.SetActive(true);
        }
        if (medal.gameObject.activeSelf) {
          medal.gameObject.SetActive(false);
        }
        if (iconShadow.gameObject.activeSelf) {
          iconShadow.gameObject.SetActive(false);
        }
      }

      if(rushButton != null) {
        // Moving the rush button to the last sibling keeps it at the end of the stats row.
        rushButton.transform.SetAsLastSibling();
      }

      UpdateResources();
    }

    public override void OnModelChange() {
      base.OnModelChange();
      if (model == null) {
        return;
      }
    }

    protected virtual void UpdateResources(){
      // Number of cost entries still to pay, or 0 when there is no model, no cost list, or the
      // build is already paid.
      int count = model != null && model.Cost != null && model.IsPayed() == false ? model.Cost.Count : 0;

      // The cost title shows only for one or two costs; with three or more, or none, it is hidden.
      title.gameObject.SetActive(count > 0 && count < 3);

      // Rows are dropped from the front until no more than count remain; for example, 4 rows with
      // count 2 removes two.
      while (changableStats.Count > count) {
        changableStats.Remove(0);
      }
      if(count == 0) {
        return;
      }
      // Rows left after trimming, never more than count; these are reused and the missing ones are
      // added.
      int length = changableStats.Count;

      ItemAmountStatView costStatView = null;

      if(model.IsPayed() == false) {
        // With count 3 and length 1, row 0 is reused and two new rows are added, each set to the
        // matching cost entry.
        for (int i = 0; i < count; i++) {
          if (i < length) {
            costStatView = changableStats.Get<ItemAmountStatView>(i);
          } else {
            costStatView = changableStats.Add<ItemAmountStatView>();
          }
          costStatView.Type = ChangeType.Cost;
          costStatView.ItemAmount = model.Cost[i];
        }
      }
    }

    protected override void Update() {
      if (model == null) {
        return;
      }
      base.Update();

      // Resetting the time every frame keeps the countdown moving without a full Refresh.
      timeStatView.SetTime(
        model.ProjectedCountdown(),
        model.ProjectedDuration(),
        Data.Collection.GameData.World.TimeMashineEffect.IsActive()
      );
    }

    public override void Clear() {
    }
  }
}
