/*
 * A tab that fades its label out and collapses the label's space when shrunk, and restores both
 * when expanded. Awake caches the parent's HorizontalLayoutGroup and the label's LayoutElement.
 * Shrink tweens the group's spacing to minus the label's preferred width, which pulls the
 * following content over the label's slot, and Expand tweens the spacing back to 5.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using Logic = DriftwoodIsland.Logic;
using DG.Tweening;

namespace DriftwoodIsland {
  public class BuildTabView : BasicTabView {

    /// <summary>
    /// Stored in counterView, keyed by this tab's GameObject.
    /// </summary>
    public int Count {
      get {
        return counterView.GetCount(gameObject);
      }
      set {
        counterView.UpdateCount(gameObject, value);
      }
    }

    [SerializeField]
    protected Image icon;

    [SerializeField]
    protected CanvasGroup textCanvasGroup;

    [SerializeField]
    protected CounterView counterView;

    private HorizontalLayoutGroup textHorizontalView;
    private LayoutElement textLayoutElement;

    protected Tweener textCanvasTweener;

    protected override void Awake() {
      if(textCanvasGroup != null) {
        textHorizontalView = textCanvasGroup.gameObject.transform.parent.gameObject.GetComponent<HorizontalLayoutGroup>();
        textLayoutElement = textCanvasGroup.GetComponent<LayoutElement>();
      }
    }

    public override void Shrink() {
      base.Shrink();

      // Without a text group Awake cached nothing, so only the base shrink runs.
      if(textCanvasGroup) {
        textCanvasGroup.DOKill(textCanvasGroup);
        textCanvasGroup.DOFade(0, 0.15f).SetEase(Ease.InOutSine);

        // Killing the previous spacing tween stops a shrink and an expand from running at the same
        // time.
        if (textCanvasTweener != null) {
          DOTween.Kill(textCanvasTweener);
        }
        textCanvasTweener = DOTween.To(() => textHorizontalView.spacing, x => textHorizontalView.spacing = x, -textLayoutElement.preferredWidth, 0.3f).SetEase(Ease.InOutSine);
      }
    }

    public override void Expand() {
      base.Expand();

      if(textCanvasGroup) {
        textCanvasGroup.DOKill(textCanvasGroup);
        // The fade-in waits 0.15s, the length of the shrink's fade-out.
        textCanvasGroup.DOFade(1, 0.3f).SetDelay(0.15f).SetEase(Ease.InOutSine);

        if (textCanvasTweener != null) {
          DOTween.Kill(textCanvasTweener);
        }
        textCanvasTweener = DOTween.To(() => textHorizontalView.spacing, x => textHorizontalView.spacing = x, 5, 0.3f).SetEase(Ease.InOutSine);
      }
    }
  }
}
