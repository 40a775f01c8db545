/*
 * Button that advertises a discounted value pack with a countdown. UpdateContent hides everything
 * when given null and ignores packs that are not discounted. Otherwise it shows the button, timer
 * and discount bubble, then fills the remaining-time bar and text from the pack's end time and
 * duration. Start waits until the game is ready, hides the parts and starts an endless pop-in,
 * pop-out loop on the bubble. A click is forwarded with the current pack data if the tutorial
 * allows it.
 */
using System.Collections;
using System.Collections.Generic;
using OblaVan;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland;

public class ValuePackButton : MonoBehaviour
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private RectTransform bubble;

    [SerializeField]
    private TextMeshProUGUI bubbleText;

    [SerializeField]
    private RectTransform time;

    [SerializeField]
    private RectTransform timeBar;

    [SerializeField]
    private TextMeshProUGUI timeText;

    private System.TimeSpan timeDuration;
    private System.DateTime timeEnd;

    public ValuePackEvent onClick = new ValuePackEvent();
    private ValuePackData _valuePackData;

    public void UpdateContent(ValuePackData valuePackData = null)
    {
        _valuePackData = valuePackData;

        if (_valuePackData == null)
        {
            button.gameObject.SetActive(false);
            time.gameObject.SetActive(false);
            bubble.gameObject.SetActive(false);
            return;
        }

        // A pack without a discount returns early and leaves the current display as it is.
        if (!_valuePackData.settings.isDiscount) { return; }

        timeDuration = _valuePackData.settings.duration;
        timeEnd = _valuePackData.settings.end;

        (button.targetGraphic as Image).sprite = _valuePackData.buttonSprite;

        // Active state is changed only when it differs, which skips redundant SetActive calls.
        if (button.gameObject.activeSelf != _valuePackData.settings.isDiscount)
        {
            button.gameObject.SetActive(_valuePackData.settings.isDiscount);
        }

        if (time.gameObject.activeSelf != _valuePackData.settings.isDiscount)
        {
            time.gameObject.SetActive(_valuePackData.settings.isDiscount);
        }

        if (bubble.gameObject.activeSelf != _valuePackData.settings.isDiscount)
        {
            bubble.gameObject.SetActive(_valuePackData.settings.isDiscount);
        }

        // Once the end time has passed, the bubble text, bar and timer keep their last values.
        if (Hourglass.ProjectedNow > timeEnd) { return; }

        bubbleText.text = _valuePackData.Discount;

        var diff = timeEnd - Hourglass.ProjectedNow;

        // The bar shows the share of time left: 30 minutes left of a two-hour duration gives 1800
        // / 7200 = 0.25.
        timeBar.anchorMax = new Vector2(Mathf.Clamp((float)(diff.TotalSeconds / timeDuration.TotalSeconds), 0, 1), timeBar.anchorMax.y);
        timeText.text = DisplayUtil.ToString(diff, false, true);
    }

    private bool CheckWait()
    {
        return Game.IsReady;
    }

    void Awake()
    {
        button.gameObject.SetActive(false);
        time.gameObject.SetActive(false);
        bubble.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitUntil(CheckWait);

        // The parts are hidden again after the wait, so the button stays hidden until
        // UpdateContent shows it.
        button.gameObject.SetActive(false);
        time.gameObject.SetActive(false);
        bubble.gameObject.SetActive(false);

        bubble.localScale = Vector3.zero;
        // The bubble starts at zero scale, and one loop lasts 5 + 1.3 + 4 + 0.4 = 10.7 seconds
        // before repeating forever.
        bubbleAnim = DOTween.Sequence();
        bubbleAnim.AppendInterval(5f);
        bubbleAnim.Append(bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
        bubbleAnim.AppendInterval(4f);
        bubbleAnim.Append(bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
        bubbleAnim.SetLoops(-1);
        bubbleAnim.Play();
    }

    private Sequence bubbleAnim;

    public void OnClick()
    {
        // Clicks are dropped while the tutorial does not allow opening "buyer_pack".
        if (!Game.Instance.TutorialCanOpen("buyer_pack")) { return; }

        AudioController.Play("button_click");

        onClick.Invoke(_valuePackData);
    }
}
