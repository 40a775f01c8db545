/*
 * Shows a countdown for a seasonal event. SetData stores the event window and flags, and while the
 * object is enabled a coroutine updates the time text and bar once a second. Before the start it
 * counts down to the start with a full bar. During the window it counts down to the end, with the
 * bar shrinking to the fraction of time remaining. Otherwise it hides itself, and OnDisable then
 * stops the loop.
 */
using System.Collections;
using DriftwoodIsland;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HalloweenTimer : UIBehaviour {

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

    private WaitForSeconds _wait = new WaitForSeconds(1f);

    public void SetData(System.DateTime eventStart, System.DateTime eventEnd, bool eventActive, bool eventCompleted)
    {
        this.eventEnd = eventEnd;
        this.eventStart = eventStart;
        this.eventActive = eventActive;
        this.eventCompleted = eventCompleted;
        this.textDescription.text = !eventActive ? Localization.Get(AvailableStrings.SEASONAL_QUEST_NOT_ACTIVE) : Localization.Get(AvailableStrings.SEASONAL_QUEST_ACTIVE);
        // The fields are assigned before this call because activating the object here can fire
        // OnEnable, which starts the loop with the new values.
        this.gameObject.SetActive(!eventCompleted);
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
            // Because the comparisons are strict, the exact start instant falls through to the
            // hide branch.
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

                // The bar shows the fraction of the window left, so a 10-day event with 2.5 days
                // remaining gives 0.25.
                bar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(difference.TotalSeconds / totalTime.TotalSeconds)), bar.rectTransform.anchorMax.y);

                textTime.text = DisplayUtil.ToString(difference, useDays: true);
            }
            else
            {
                gameObject.SetActive(false);
                yield break;
            }

            yield return _wait;
        }
    }
}
