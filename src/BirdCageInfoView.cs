/*
 * A dialog that grows from 62 to 280 units tall over half a second with an overshoot ease and uses
 * the shared DialogView open and close flow; the static instance holds the last awakened one.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class BirdCageInfoView : DialogView 
{
    public static BirdCageInfoView instance;

    public TextMeshProUGUI buttonText;
    public Image buttonImage;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public override void Show()
    {
        OnShowStart();

        RectTransform rt = transform as RectTransform;
        rt.DOKill();
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, 62.0f);
        rt.DOSizeDelta(new Vector2(rt.sizeDelta.x, 280.0f), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }

    protected override void OnShowEnd()
    {
        base.OnShowEnd();
    }

    protected override void OnHideEnd()
    {
        base.OnHideEnd();
        // Runs after the base hide has deactivated the dialog, so its assets can be released.
        Resources.UnloadUnusedAssets();
    }
}
