/*
 * Dialog that lists selectable languages, spawned from the "views" pool when the dialog starts
 * showing and returned when it finishes hiding. Picking a row stores the choice in PlayerPrefs,
 * switches localization, relocalizes game data and refreshes the game before navigating back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using PathologicalGames;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland;

public class LanguageView : DialogView {
  [SerializeField]
  private ScrollRect scrollRect;
  [SerializeField]
  private TextMeshProUGUI textInfo;

  private List<LanguageItem> items = new List<LanguageItem>();

  public void ShowDelayed(float DELAY) {
    OnShowStart();

    rectTransform.DOKill();
    rectTransform.sizeDelta= new Vector2(rectTransform.sizeDelta.x, 62f);
    // Grows the dialog from 62 to 430 in height after DELAY seconds.
    rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 430f), 0.5f).SetDelay(DELAY).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
  }

  protected override void OnShowStart() {
    AddItems();
    base.OnShowStart();
  }

  /// <summary>
  /// Back navigation on this view closes the dialog and removes it from the navigation stack.
  /// </summary>
  protected override void OnNavigation(GameObject view) {
    if (view == this.gameObject) {
      this.Hide();
      Navigation.Remove(view);
    }
  }

  protected override void OnHideEnd() {
    base.OnHideEnd();
    ClearItems();
  }

  public void SetLanguage(string CODE) {
    // "xx" in any case means follow the device locale, or the default language when no locale is
    // found.
    if (CODE.ToUpper() == "XX") {
      CODE = Localization.GetLocale() ?? Localization.Default;
      PlayerPrefs.DeleteKey("language");
    } else {
      PlayerPrefs.SetString("language", CODE);
    }

    PlayerPrefs.Save();
    Localization.SetLanguage(CODE, false);
    // Game data is relocalized before Game.Instance.Refresh redraws with the new language.
    Collection.Factory.Localize(Collection.GameData);
    Game.Instance.Refresh();

    PlayerPrefs.SetString("language", CODE);
    PlayerPrefs.Save();

    Navigation.Back(this.gameObject);
  }

  private void AddItems() {
    // Clears first, so showing again never duplicates rows.
    ClearItems();
    
    LanguageItem item = PoolManager.Pools["views"].Spawn("LanguageItem", scrollRect.content)
      .GetComponent<LanguageItem>();
    // The first row is the "xx" device-language entry, and the current language is left out of the
    // list.
    item.Init(this, "xx", 177);
    items.Add(item);

    foreach (string code in Localization.languages.Keys) {
      if (code == Localization.currentCode) {
        continue;
      }

      item = PoolManager.Pools["views"].Spawn("LanguageItem", scrollRect.content)
        .GetComponent<LanguageItem>();
      item.Init(this, code, Localization.languages[code]);
      items.Add(item);
    }

    // Keeps the info text above every spawned row.
    textInfo.transform.SetAsFirstSibling();
  }

  private void ClearItems() {
    foreach (LanguageItem item in items) {
      item.Destroy();
      PoolManager.Pools["views"].Despawn(item.transform);
    }

    items.Clear();
  }
}
