/*
 * Runs a live-event countdown panel from the event passed to SetData. When the event has no
 * conditions, the panel shows the conditions text and hides the bar and info icon; otherwise it
 * shows the upcoming or active label together with both. While enabled, a coroutine updates the
 * remaining time and bar once a second and hides the panel when the window is over, unless the
 * event is unavailable. ShowInfo opens the reward view for the stored event while it is active.
 */
using System.Collections;
using DriftwoodIsland;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WinterTimer : UIBehaviour {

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
    private bool eventActive;
    private bool eventCompleted;

    private bool eventUnavailable;

    private WinterLiveEvent liveEvent;

    private WaitForSeconds _wait = new WaitForSeconds(1f);

    public void SetData(WinterLiveEvent liveEvent)
    {
        this.liveEvent = liveEvent;
        this.eventEnd = liveEvent.LiveEvent.End;
        this.eventStart = liveEvent.LiveEvent.Start;
        this.eventActive = liveEvent.IsActive();
        this.eventCompleted = liveEvent.IsComplete();
        // Here unavailable depends only on the event lacking conditions.
        this.eventUnavailable = !liveEvent.HasConditions();

        if (eventUnavailable)
        {
            textDescription.text = liveEvent.GetConditionsText();
            bar.transform.parent.gameObject.SetActive(false);
            info.gameObject.SetActive(false);
        }
        else
        {
            this.textDescription.text = !eventActive ? Localization.Get(AvailableStrings.SEASONAL_QUEST_NOT_ACTIVE) : Localization.Get(AvailableStrings.SEASONAL_QUEST_ACTIVE);
            bar.transform.parent.gameObject.SetActive(true);
            info.gameObject.SetActive(true);
        }
        // Completed events hide the panel, and activating it here may fire OnEnable, which starts
        // the loop.
        this.gameObject.SetActive(!eventCompleted);

        // Both flags must hold because a coroutine can only start on an object that is active in
        // the hierarchy.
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

                // The bar width is the remaining share of the window, so 6 hours left of a 24-hour
                // event gives 0.25.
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

    /// <summary>
    /// Does nothing before SetData or while the event is not active.
    /// </summary>
    public void ShowInfo()
    {
        if (liveEvent != null && eventActive)
        {
            WinterRewardView.instance.Show(liveEvent);
        }
    }
}
