/*
 * Three-page dialog for a winter live event. Next advances through two info pages, and the third
 * page lists one pooled WinterRewardViewItem per event reward with an OK button. Show(liveEvent)
 * clears leftovers, spawns and initializes the items, records the event window, opens page 0 and
 * starts a countdown that updates once per second. The countdown hides itself when the projected
 * time falls outside the window. Hiding scales the panel out; when that ends, the coroutines stop
 * and the items return to the "views" pool.
 */
using DG.Tweening;
using DriftwoodIsland.Data;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class WinterRewardView : DialogView {
    public static WinterRewardView instance;
    [SerializeField] private RectTransform page0;
    [SerializeField] private RectTransform page1;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button okButton;
    [SerializeField] private RectTransform holder;
    [SerializeField] private GameObject timerHolder;
    [SerializeField] private TextMeshProUGUI timerTime;
    [SerializeField] private RectTransform timerBar;
    /// <summary>
    /// Items spawned by the current Show; DestroyItems returns them to the pool and empties this
    /// list.
    /// </summary>
    private List<WinterRewardViewItem> items = new List<WinterRewardViewItem>();
    private System.DateTime timeStart;
    private System.DateTime timeEnd;
    private WaitForSeconds waitSecond = new WaitForSeconds(1f);

    private int _page;

    protected override void Awake() {
        instance = this;
        base.Awake();
    }

    protected override void OnShadeClick() {
    }

    /// <summary>
    /// Every page element is switched off first, so each case only turns on its own. Page 2 grows
    /// the panel to 450 high, pages 0 and 1 use 350, and any other id leaves everything hidden.
    /// </summary>
    void SetPage(int id) {
        page0.gameObject.SetActive(false);
        page1.gameObject.SetActive(false);
        holder.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        _page = id;
        
        switch (_page) {
            case 0:
                page0.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);
                rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350), 0.3f);
                break;
            case 1:
                page1.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);
                rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350), 0.3f);
                break;
            case 2:
                rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 450), 0.3f);
                holder.gameObject.SetActive(true);
                okButton.gameObject.SetActive(true);
                break;
        }
    }

    public void OnNextClick() {
        AudioController.Play("button_click");
        // Page 2 is the last page, so Next has no effect there.
        if (_page < 2) {
            SetPage(_page + 1);
        }
    }

    public void OnOkClick() {
        AudioController.Play("button_click");
        Hide();
    }

    public void Show(WinterLiveEvent liveEvent) {
        // Cleared first so a repeated Show does not keep an old timer or duplicate items. A null
        // event returns after this cleanup without opening the dialog.
        StopAllCoroutines();
        DestroyItems();
        if (liveEvent == null) {
            return;
        }
        var rewards = liveEvent.GetRewards();
        for (int i = 0; i < rewards.Count; i++) {
            // Each item is spawned from the "views" pool, parented under holder, and kept in items
            // for later despawn.
            WinterRewardViewItem item = PathologicalGames.PoolManager.Pools["views"].Spawn("WinterRewardViewItem", holder).GetComponent<WinterRewardViewItem>();
            WinterReward reward = rewards[i];
            item.Init(reward);
            items.Add(item);
        }
        timeStart = liveEvent.LiveEvent.Start;
        timeEnd = liveEvent.LiveEvent.End;
        SetPage(0);
        Show();
        StartCoroutine(UpdateTimer());
    }

    public override void Show() {
        OnShowStart();
        RectTransform r = transform as RectTransform;
        r.DOKill();
        r.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        r.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }
    
    public override void Hide() {
        OnHideStart();
        RectTransform r = transform as RectTransform;
        r.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.5f).SetDelay(0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
    }

    IEnumerator UpdateTimer() {
        while (true) {
            System.DateTime now = DriftwoodIsland.Data.Hourglass.ProjectedNow;
            if (now < timeStart || now > timeEnd) {
                // Outside the event window the timer is hidden and the loop ends.
                // StopAllCoroutines also stops any other coroutine on this view.
                StopAllCoroutines();
                timerHolder.gameObject.SetActive(false);
                yield break;
            } else {
                timerHolder.gameObject.SetActive(true);
                timerTime.text = SpanToTime(timeEnd - now);
                // Fraction of the window still remaining; 2 days left of 8 gives 0.25, so the bar
                // empties as the event runs.
                float percent = Mathf.Clamp01((float)((timeEnd - now).TotalSeconds / (timeEnd - timeStart).TotalSeconds));
                timerBar.anchorMax = new Vector2(percent, 1f);
            }
            yield return waitSecond;
        }
    }

    /// <summary>
    /// Shows the two largest units, such as "2d 5h" or "3h 12m". Under an hour, more than 10
    /// minutes shows minutes alone ("25m"), 10 or fewer adds seconds ("7m 30s"), and under a minute
    /// shows only seconds.
    /// </summary>
    static string SpanToTime(System.TimeSpan SPAN) {
        int days;
        if ((days = SPAN.Days) > 0) {
            return days + "d " + SPAN.Hours + "h";
        }
        int hours;
        if ((hours = SPAN.Hours) > 0) {
            return hours + "h " + SPAN.Minutes + "m";
        }
        int minutes;
        if ((minutes = SPAN.Minutes) > 0) {
            if (minutes > 10) {
                return minutes + "m";
            }
            return minutes + "m " + SPAN.Seconds + "s";
        }
        return SPAN.Seconds + "s";
    }

    void DestroyItems() {
        for (int i = 0; i < items.Count; i++) {
            WinterRewardViewItem item = items[i];
            item.Destroy();
            PathologicalGames.PoolManager.Pools["views"].Despawn(item.transform);
        }
        items.Clear();
    }

    /// <summary>
    /// Cleanup waits for the hide tween to finish so the items stay visible while the panel scales
    /// out.
    /// </summary>
    protected override void OnHideEnd() {
        StopAllCoroutines();
        DestroyItems();
        base.OnHideEnd();
    }
}
