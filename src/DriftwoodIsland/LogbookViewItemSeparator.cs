/*
 * Shows a logbook divider bar that grows vertically from zero to full height in 0.1 s after the
 * given delay, then calls OnShow.
 */
namespace DriftwoodIsland
{
  using DG.Tweening;

  using TMPro;

  using UnityEngine;
  using UnityEngine.UI;

  public class LogbookViewItemSeparator : LogbookViewItem
  {
    #region viewItem
    protected override void ShowAnimate(float DELAY)
    {
      float duration = 0.1f;
      float delay    = DELAY;

      // The x scale stays 1, so only the height animates.
      this.imageBar.localScale = new Vector2(1.0f, 0f);
      this.showTween = this.imageBar.DOScaleY(1.0f, duration).SetDelay(delay).OnComplete(this.OnShow);
    }
    #endregion

    #region serialized
    [SerializeField]
    private RectTransform imageBar = null;
    #endregion
  }
}
