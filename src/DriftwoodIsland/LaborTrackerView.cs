/*
 * Shows the resources that labor produced while the player was offline and offers a rewarded video
 * that marks the gain as boosted. Show reads the production list from LaborManager and fills a
 * Stats list with one view per item. The offline gain is applied, and the timers reset, only when
 * the dialog finishes hiding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland {
  public class LaborTrackerView : DialogView {
    public static LaborTrackerView instance;

    public RectTransform itemsContainter;
    public TextMeshProUGUI buttonText;
    public TextMeshProUGUI watchAdText;
    public Button okButton;
    public Button watchAdButton;
    
    private Stats gains;
    private List<ItemModifier> production;
    private float defaultHeight = 226;
    private bool hasWatchedAd;
    private float contentHeight;
    private Tweener tweener;

    protected override void Awake() {
      base.Awake();
      instance = this;
      gains = new Stats(itemsContainter);
    }

    public override void Show() {
      hasWatchedAd = false;
      production = LaborManager.instance.LaborTracking.Production;

      // With no tracked production, the dialog is not shown at all.
      if (production == null) {
        return;
      }
      Refresh();

      OnShowStart();
      rectTransform.DOKill();
      // Starts from a collapsed height of 62 and tweens up to defaultHeight plus the content
      // height.
      rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 62f);
      // The end value uses contentHeight from the previous show. OnStart calls
      // RecalculateContentSize, which replaces it once the list layout has been rebuilt.
      tweener = rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, defaultHeight + contentHeight), 0.5f).OnStart(RecalculateContentSize).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }

    void Refresh() {
      int count = production.Count;
      // Reuses existing views. Example: 5 views and 3 items removes two from the front and then
      // updates views 0–2. 2 views and 4 items updates 0–1 and adds 2–3.
      while (gains.Count > count) {
        gains.Remove(0);
      }

      int previousCount = gains.Count;
      for (int i = 0; i < count; i++) {
        ItemModifierStatView view = null;
        if (i >= previousCount) {
          view = gains.Add<ItemModifierStatView>();
        }
        else if (i < previousCount) {
          view = gains.Get<ItemModifierStatView>(i);
        }

        view.Type = ChangeType.Gain;
        view.ItemModifier = production[i];
      }

      // Produces "50% " followed by localized text 6719.
      watchAdText.text = Mathf.FloorToInt(50).ToString() + "% " + Localization.Get(6719);
      watchAdButton.gameObject.SetActive(!hasWatchedAd);
      LayoutRebuilder.ForceRebuildLayoutImmediate(itemsContainter);
    }

    void RecalculateContentSize() {
      contentHeight = itemsContainter.rect.height;
      tweener.ChangeEndValue(new Vector2(rectTransform.sizeDelta.x, defaultHeight + contentHeight));
    }

    public void WatchAd() {
      // Removing before adding keeps the listener registered once, however often the button is
      // tapped.
      AdsManager.instance.OnVideoAddReward.RemoveListener(OnReward);
      AdsManager.instance.OnVideoAddReward.AddListener(OnReward);
      AdsManager.instance.ShowVideo("Offline resource gain", "production boost", gameObject);
    }

    private void OnReward(AdInfo info) {
      // Ignores rewards from videos started by other callers and videos that were not watched
      // through.
      if (info.caller != this.gameObject) {
        return;
      }
      if (!info.isReward) {
        return;
      }
      hasWatchedAd = true;
      // Records the ad bonus with LaborManager, then refreshes the list, which also hides the
      // watch button.
      LaborManager.instance.SaveOfflineProduction(hasWatchedAd);
      Refresh();
    }

    protected override void OnHideEnd() {
      base.OnHideEnd();
      // Applies the offline production when the dialog closes, then clears the list views.
      LaborManager.instance.GainOfflineProduction();
      Work.ResetAllTimers(true);
      gains.Clear();
    }
  }
}
