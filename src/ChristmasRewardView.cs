/*
 * Shows a dialog with a countdown to the end of a Christmas live event. Show(ChristmasLiveEvent)
 * copies the event's start and end times, then starts the UpdateTimer coroutine, which reads
 * Hourglass.ProjectedNow once per second. The dialog opens and closes with scale tweens. Clicking
 * the shade does nothing, so only the OK button closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using PathologicalGames;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class ChristmasRewardView : DialogView {
  public static ChristmasRewardView instance;

  [SerializeField]
  private Button okButton;
  [SerializeField]
  private GameObject timerHolder;
  [SerializeField]
  private TextMeshProUGUI timerTime;
  [SerializeField]
  private RectTransform timerBar;

  private WaitForSeconds waitSecond = new WaitForSeconds(1f);

  private DateTime timeStart;
  private DateTime timeEnd;

  protected override void Awake() {
    instance = this;
    base.Awake();
  }

  protected override void OnShadeClick() { }

  public void OnOkClick() {
    AudioController.Play("button_click");
    Hide();
  }

  public void Show(ChristmasLiveEvent liveEvent) {
    // Stopping coroutines first means only one timer runs when Show is called again. A null event
    // returns before anything is shown.
    StopAllCoroutines();

    DestroyItems();

    if (liveEvent == null) {
      return;
    }

    timeStart = liveEvent.LiveEvent.Start;
    timeEnd = liveEvent.LiveEvent.End;
    okButton.gameObject.SetActive(true);
    // Grows the dialog to a height of 350 while the scale tween plays.
    rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350f), 0.3f);

    Show();
    this.StartCoroutine(UpdateTimer());
  }

  public override void Show() {
    OnShowStart();
    RectTransform t = transform as RectTransform;
    // Cancels any tween still running on the transform, so the pop-in always starts from 0.01
    // scale.
    t.DOKill();
    t.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    t.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
  }

  public override void Hide() {
    OnHideStart();

    RectTransform t = transform as RectTransform;
    t.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.5f).SetDelay(0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
  }

  IEnumerator UpdateTimer() {
    while (true) {
      DateTime time = Hourglass.ProjectedNow;
      // Outside the event window the timer row is hidden and the loop ends for good.
      if (time < timeStart || time > timeEnd) {
        StopAllCoroutines();
        timerHolder.gameObject.SetActive(false);
        yield break;
      }
      timerHolder.gameObject.SetActive(true);
      timerTime.text = SpanToTime(timeEnd - time);

      // The bar shows the remaining fraction of the event. Example: a 100 s event with 25 s
      // elapsed gives 75 / 100, so anchorMax.x is 0.75. Clamp01 keeps it within 0 to 1.
      float percent = Mathf.Clamp01((float)((timeEnd - time).TotalSeconds / (timeEnd - timeStart).TotalSeconds));
      timerBar.anchorMax = new Vector2(percent, 1);

      yield return waitSecond;
    }
  }

  /// <summary>
  /// Shows only the two largest units. Example: 2 days 5 hours gives "2d 5h". Above 10 minutes the
  /// seconds are dropped, so 12 m 30 s shows "12m", while 7 m 30 s shows "7m 30s".
  /// </summary>
  static string SpanToTime(TimeSpan SPAN) {
    int spanData;

    if ((spanData = SPAN.Days) > 0) {
      return spanData + "d " + SPAN.Hours + "h";
    }
    if ((spanData = SPAN.Hours) > 0) {
      return spanData + "h " + SPAN.Minutes + "m";
    }
    if ((spanData = SPAN.Minutes) > 0) {
      if (spanData > 10) {
        return spanData + "m";
      }
      return spanData + "m " + SPAN.Seconds + "s";
    }

    return SPAN.Seconds + "s";
  }

  private void DestroyItems() {

  }

  protected override void OnHideEnd() {
    // Stops the timer once the dialog has finished scaling out.
    StopAllCoroutines();
    DestroyItems();
    base.OnHideEnd();
  }
}
