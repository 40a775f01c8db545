/*
 * Shows a countdown for a live event, using the event object passed to SetData for its window, its
 * active and complete flags and its display conditions. When the event has no conditions but
 * should still be displayed, the description shows the conditions text and the bar is hidden.
 * Otherwise the usual upcoming or active label and the bar are shown. While enabled, a coroutine
 * refreshes the time text and bar every second and hides the object once the window is over,
 * unless the event is flagged unavailable.
 */
using System.Collections;
using DriftwoodIsland;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ValentinesTimer : UIBehaviour
{

    [SerializeField]
    private TextMeshProUGUI textDescription;
    [SerializeField]
    private TextMeshProUGUI textTime;
    [SerializeField]
    private Image bar;

    private System.DateTime eventStart;
    private System.DateTime eventEnd;
    private bool eventActive;
    private bool eventCompleted;

    private bool eventUnavailable;

    private ValentinesLiveEvent liveEvent;

    private WaitForSeconds _wait = new WaitForSeconds(1f);



    public void SetData(ValentinesLiveEvent liveEvent)
    {
        this.liveEvent = liveEvent;
        this.eventEnd = liveEvent.LiveEvent.End;
        this.eventStart = liveEvent.LiveEvent.Start;
        this.eventActive = liveEvent.IsActive();
        this.eventCompleted = liveEvent.IsComplete();
        // Unavailable means the event has no conditions yet should still display; this flag also
        // stops the loop from hiding the view outside the window.
        this.eventUnavailable = !liveEvent.HasConditions() && liveEvent.DisplayCondition();

        if (eventUnavailable)
        {
            textDescription.text = liveEvent.GetConditionsText();
            bar.transform.parent.gameObject.SetActive(false);
        }
        else if (!eventUnavailable)
        {
            this.textDescription.text = !eventActive ? Localization.Get(AvailableStrings.SEASONAL_QUEST_NOT_ACTIVE) : Localization.Get(AvailableStrings.SEASONAL_QUEST_ACTIVE);
            bar.transform.parent.gameObject.SetActive(true);
        }
        
        // The view is visible only while the event is not completed and its display condition
        // holds.
        this.gameObject.SetActive(!eventCompleted && liveEvent.DisplayCondition());

        // activeInHierarchy is checked as well because a coroutine can only start on an object
        // that is active in the scene, not just active itself.
        if (this.gameObject.activeSelf && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateData());
        }
    }

    protected override void OnEnable()
    {
        if (!eventCompleted)
        {
            StartCoroutine(UpdateData());
        }

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        this.StopAllCoroutines();
        base.OnDisable();
    }

    IEnumerator UpdateData()
    {

        while (true)
        {
            if (eventCompleted)
            {
                gameObject.SetActive(false);
                yield break;
            }
            var now = DriftwoodIsland.Data.Hourglass.ProjectedNow;
            if (!eventActive && now < eventStart)
            {
                System.TimeSpan difference = eventStart - now;

                bar.rectTransform.anchorMax = new Vector2(1, bar.rectTransform.anchorMax.y);

                textTime.text = DisplayUtil.ToString(difference, useDays: true);
            }
            else if (eventActive && now > eventStart && now < eventEnd)
            {
                System.TimeSpan difference = (eventEnd - now);
                System.TimeSpan totalTime = eventEnd - eventStart;

                bar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(difference.TotalSeconds / totalTime.TotalSeconds)), bar.rectTransform.anchorMax.y);

                textTime.text = DisplayUtil.ToString(difference, useDays: true);
            }
            else if (!eventUnavailable)
            {
                gameObject.SetActive(false);
                yield break;
            }

            yield return _wait;
        }
    }
}
