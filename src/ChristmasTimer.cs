/*
 * Shows a countdown for a live event, driven by a once-per-second coroutine. SetData caches the
 * event's start, end and state flags. It then sets the description and whether the bar and info
 * button show, and hides the whole object when the event is complete or its display condition
 * fails. While the object is enabled, UpdateData shows the time until the start with a full bar,
 * or the time until the end with a bar shrinking toward zero, and deactivates the object when
 * neither case fits. OnDisable stops the loop, and OnEnable restarts it unless the event is
 * complete.
 */
using System.Collections;


using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

using UnityEngine.Serialization;

public class ChristmasTimer : UIBehaviour
{
  [SerializeField]
  private TextMeshProUGUI textDescription;
  [SerializeField]
  private TextMeshProUGUI textTime;
  [SerializeField]
  private Image bar;

  [SerializeField]
  private Image info;
  private System.DateTime eventStart;
  private System.DateTime eventEnd;
  /// <summary>
  /// One cached wait object is yielded on every tick, so the loop does not allocate a new one each
  /// second.
  /// </summary>
  private WaitForSeconds _wait = new WaitForSeconds(1);

  private bool eventActive;
  private bool eventCompleted;
  private bool eventUnavailable;

  private ChristmasLiveEvent liveEvent;

  public void SetData(ChristmasLiveEvent liveEvent) {
    this.liveEvent = liveEvent;
    eventEnd = liveEvent.LiveEvent.End;
    eventStart = liveEvent.LiveEvent.Start;
    eventActive = liveEvent.IsActive();
    eventCompleted = liveEvent.IsComplete();
    // Unavailable here means HasConditions returned false; the description then shows the
    // condition text instead of a countdown label.
    eventUnavailable = !liveEvent.HasConditions();

    if (eventUnavailable) {
      textDescription.text = liveEvent.GetConditionsText();
      // The bar's parent is hidden so that the whole bar frame goes, not only the fill.
      bar.transform.parent.gameObject.SetActive(false);
      info.gameObject.SetActive(false);
    } else if(!eventUnavailable) {
      // One localized label is used while the event runs and another before it starts.
      textDescription.text = eventActive ? Localization.Get(578) : Localization.Get(577);
      bar.transform.parent.gameObject.SetActive(true);
      info.gameObject.SetActive(eventActive);
    }


    gameObject.SetActive(!eventCompleted && liveEvent.DisplayCondition());

    // A coroutine can only be started on an object that is active in the hierarchy, so both checks
    // guard StartCoroutine.
    if (gameObject.activeSelf && gameObject.activeInHierarchy) {
      StartCoroutine(UpdateData());
    }
  }

  protected override void OnEnable() {
    if (!eventCompleted) {
      StartCoroutine(UpdateData());
    }
    base.OnEnable();
  }

  protected override void OnDisable() {
    StopAllCoroutines();
    base.OnDisable();
  }

  private IEnumerator UpdateData() {
    while (true) {
      if (eventCompleted) {
        gameObject.SetActive(false);
        yield break;
      }

      // Time is read from Hourglass.ProjectedNow, not from the system clock, so the countdown
      // follows the game's notion of now.
      System.DateTime now = DriftwoodIsland.Data.Hourglass.ProjectedNow;

      if (!this.eventActive && (now < eventStart)) {
        System.TimeSpan eventStartIn = eventStart - now;

        // Before the start the bar stays at full width and only the text counts down.
        bar.rectTransform.anchorMax = new Vector2(1f, bar.rectTransform.anchorMax.y);
        textTime.text = DriftwoodIsland.DisplayUtil.ToString(eventStartIn, false, true);
      } else if (eventActive && now > eventStart && now < eventEnd) {
        System.TimeSpan eventEndIn = eventEnd - now;
        System.TimeSpan eventDuration = eventEnd - eventStart;
        // The bar's right anchor is the fraction of the event still left; for example, 2.5 days
        // left of a 10-day event gives 0.25. Clamp01 keeps it within 0 to 1.
        bar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(eventEndIn.TotalSeconds / eventDuration.TotalSeconds)), bar.rectTransform.anchorMax.y);

        textTime.text = DriftwoodIsland.DisplayUtil.ToString(eventEndIn, true, true);
      } else if (!eventUnavailable) {
        gameObject.SetActive(false);
        yield break;
      }
      yield return _wait;
    }
  }

  public void ShowInfo() {
    // The reward view opens only for an event that was active when SetData last ran.
    if (liveEvent != null && eventActive) {
      ChristmasRewardView.instance.Show(liveEvent);
    }
  }
}
