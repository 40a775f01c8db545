/*
 * Shows a hunt tier as a row of filled and empty backgrounds. It slides the panel in when the tier
 * is above zero, and out to the left otherwise. Setting Tier refreshes immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using DriftwoodIsland;
using OblaVan;

public class HuntScoreView : BasicView
{
    [SerializeField]
    private Sprite emptySprite;
    [SerializeField]
    private Sprite fullSprite;

    private int _tier = 0;
    private RectTransform rectTransform;

    public int Tier
    {
        set { 
            _tier = value;
            Refresh();
        }
    }

    [SerializeField]
    private List<Image> backgrounds;

    protected override void Awake()
    {
        base.Awake();

        rectTransform = this.transform as RectTransform;
    }

    public override void Refresh()
    {
        for (int i = 0; i < backgrounds.Count; i++)
        {
            // Only the first tier-minus-one backgrounds are filled. Tier 3 fills indices 0 and 1;
            // tier 1 or 0 fills none.
            backgrounds[i].sprite = i < _tier-1 ? fullSprite : emptySprite;
        }

        // A running slide is killed, so the new one starts from the current position.
        if (DOTween.IsTweening(rectTransform))
            rectTransform.DOKill();

        if(_tier > 0)
        {
            rectTransform.DOAnchorPosX(0, 0.3f).SetEase<Tweener>(Ease.OutQuad);
        }
        else
        {
            // Slides left by the panel's own width.
            rectTransform.DOAnchorPosX(-rectTransform.rect.width, 0.3f).SetEase<Tweener>(Ease.OutQuad);
        }
    }
}
