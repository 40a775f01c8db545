/*
 * Shows the closing row of the logbook. Its padding slides it in from the left, and clicking it
 * plays a click sound and hides the view.
 */
namespace DriftwoodIsland
{
  using DG.Tweening;

  using TMPro;

  using UnityEngine;
  using UnityEngine.UI;

  using LayoutElement = UnityEngine.UI.LayoutElement;
  using Text = TMPro.TextMeshProUGUI;

  public class LogbookViewItemClose : LogbookViewItem
  {
    #region viewItem
    protected override void ShowAnimate(float DELAY)
    {
      float duration = 0.4f;
      float delay    = DELAY;

      int progressBarWidth = Mathf.CeilToInt((this.view.transform as RectTransform).rect.width) + 1;
      // The padding starts at (-width+38, width) and eases to (0, 38), then OnShow runs.
      this.layout.padding = new RectOffset(-progressBarWidth + 38, progressBarWidth, 0, 0);
      this.showTween = DOTween.To(() => this.layout.padding, (RectOffset R) => this.layout.padding = R, new RectOffset(0, 38, 0, 0), duration).
      SetDelay(delay).
      SetEase(Ease.OutBack).OnComplete(this.OnShow);
    }
    #endregion

    /// <summary>
    /// A write-only property that forwards straight to the TextMeshPro label.
    /// </summary>
    public string text{ set{ this.textHolder.text = value; } }

    #region callback
    public void OnClick()
    {
      AudioController.Play("button_click");

      // Hides the whole logbook view, not only this entry.
      this.view.Hide();
    }
    #endregion

    #region LogbookViewItem
    public override void Destroy()
    {
      base.Destroy();
    }
    #endregion

    #region serialized
    [SerializeField]
    private LayoutGroup layout = null;
    [SerializeField]
    private Text textHolder    = null;
    #endregion
  }
}
