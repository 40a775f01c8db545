/*
 * A pooled toast label. Init sets the text and runs a coroutine that can pop the label in, holds
 * it for DELAY seconds, and can shrink it out. It then stops its work and returns to the "stats"
 * pool.
 */
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using DOTween = DG.Tweening.DOTween;

public class ToastItem : UIBehaviour
{
    [SerializeField] private TextMeshProUGUI text;

    private RectTransform rectTransform;
    [SerializeField] private bool animateIntro = true;
    [SerializeField] private bool animateOutro = true;
    private static Vector2 minScale = new Vector2(0.1f, 0.1f);
    private static Vector2 maxScale = Vector2.one;
    
    protected override void Awake()
    {
        base.Awake();
        rectTransform = transform as RectTransform;
    }

    public void Init(string TEXT, float DELAY)
    {
        StartCoroutine(Animate(TEXT, DELAY));
    }

    private IEnumerator Animate(string TEXT, float DELAY)
    {
        // Kills tweens left from the object's previous use, since it comes from a pool.
        rectTransform.DOKill();
        text.text = TEXT;
        // Rebuilds the text mesh right away.
        text.ForceMeshUpdate();
        if (animateIntro)
        {
            rectTransform.localScale = minScale;
            // OutBack overshoots the full size a little before it settles at 1.
            var preTween = rectTransform.DOScale(maxScale, 0.4f).SetEase(Ease.OutBack);
            yield return preTween.WaitForCompletion();
        }
        else
        {
            rectTransform.localScale = maxScale;
        }

        // The hold starts after the intro, so with both animations a toast lasts about 0.4 + DELAY
        // + 0.4 seconds.
        yield return new WaitForSeconds(DELAY);
        if (animateOutro)
        {
            rectTransform.DOKill();
            rectTransform.DOScale(minScale, 0.4f).SetEase(Ease.InBack).OnComplete(Remove);
        }
        else
        {
            Remove();
        }
        
    }

    public void Remove()
    {
        Debug.Log("Removing Toast");
        // Stops the coroutine and any tweens first, since Remove can also be called directly while
        // the toast is still animating.
        StopAllCoroutines();
        DOTween.Kill(rectTransform);
        PoolManager.Pools["stats"].Despawn(rectTransform);
    }
}
