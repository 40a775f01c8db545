/*
 * Draws a highlight frame around a parent RectTransform. The frame's size is the parent's rect
 * plus padding, either fixed or pulsing back and forth between a minimum and maximum through a
 * looping DOTween size tween. Orientation shows one of four side views and anchors the container
 * to the opposite edge. Text changes the label only when the string differs. Clear kills the pulse
 * tween so that a pooled tag starts from rest.
 */
using System;

using PathologicalGames;

using DG.Tweening;

using UnityEngine;
using TMPro;
using OblaVan;

namespace DriftwoodIsland
{
  /// <summary>
  /// Tag.
  /// </summary>
  public class Tag : BasicView
  {
    #region Private Variables
    /// <summary>
    /// Non-null only while the frame is pulsing.
    /// </summary>
    protected Tweener sizeDeltaTweener;
    #endregion

    #region Serializable Private Variables
    [SerializeField]
    protected RectTransform rectTransform;

    [SerializeField]
    protected RectTransform containerTransform;

    [SerializeField]
    protected TextMeshProUGUI tagText;

    [SerializeField]
    protected RectTransform topView;
    [SerializeField]
    protected RectTransform bottomView;
    [SerializeField]
    protected RectTransform leftView;
    [SerializeField]
    protected RectTransform rightView;

    [SerializeField]
    protected RectTransform selectedView;

    [SerializeField]
    private bool sticky = true;

    /// <summary>
    /// Last text pushed to the label, used to skip redundant label updates.
    /// </summary>
    private string currentText = string.Empty;

    #endregion

    #region Animation Variables
    /// <summary>
    /// Set by the two SetPadding overloads: true for the pulsing range and false for fixed padding.
    /// </summary>
    private bool isAnimating;
    [SerializeField]
    private GroupOrientation orentation;

    /// <summary>
    /// Padding added to the parent's size: min and max for pulsing, padding for the fixed size,
    /// offset for the anchored position.
    /// </summary>
    Vector2 minPadding;
    Vector2 maxPadding;
    Vector2 padding;
    Vector2 offset;

    /// <summary>
    /// Parent rect captured by SetSize; later resizes of the parent are not followed until SetSize
    /// is called again.
    /// </summary>
    Rect rect;
    #endregion

    #region Properties
    public GroupOrientation Orientation {
      get { return orentation; }
      set {
        orentation = value;

        switch (Orientation) {
        // For Top, the container is pivoted at its top and anchored to the bottom centre; each
        // other case mirrors this.
        case GroupOrientation.Top:
          selectedView = topView;
          containerTransform.pivot = new Vector2(0.5f, 1f);
          containerTransform.anchorMin = new Vector2(0.5f, 0);
          containerTransform.anchorMax = new Vector2(0.5f, 0);
          break;
        case GroupOrientation.Bottom:
          selectedView = bottomView;
          containerTransform.pivot = new Vector2(0.5f, 0);
          containerTransform.anchorMin = new Vector2(0.5f, 1);
          containerTransform.anchorMax = new Vector2(0.5f, 1);
          break;
        case GroupOrientation.Left:
          selectedView = leftView;
          containerTransform.pivot = new Vector2(0, 0.5f);
          containerTransform.anchorMin = new Vector2(1, 0.5f);
          containerTransform.anchorMax = new Vector2(1, 0.5f);
          break;
        case GroupOrientation.Right:
          selectedView = rightView;
          containerTransform.pivot = new Vector2(1, 0.5f);
          containerTransform.anchorMin = new Vector2(0, 0.5f);
          containerTransform.anchorMax = new Vector2(0, 0.5f);
          break;
        }
        // After these calls, selectedView is the only one of the four side views left active.
        ViewSwitch(topView.gameObject, selectedView.gameObject);
        ViewSwitch(bottomView.gameObject, selectedView.gameObject);
        ViewSwitch(leftView.gameObject, selectedView.gameObject);
        ViewSwitch(rightView.gameObject, selectedView.gameObject);
      }
    }
    public bool Sticky {
      get { return sticky; }
      set {
        sticky = value;
        Refresh();
      }
    }
    string text;

    public string Text {
      get { return text; }
      set {
        text = value;
        // The label is rewritten only when the text actually changes, but Refresh runs either way.
        if (currentText != text) {
          currentText = text;
          tagText.text = text;
        }
        Refresh();
      }
    }

    #endregion

    #region Methods

    public void SetSize(RectTransform parent) {
      rect = parent.rect;
      Refresh();
    }

    /// <summary>
    /// Fixed padding: for example, padding 10 on a 100×40 parent gives a 110×50 frame.
    /// </summary>
    public void SetPadding(float padding) {
      isAnimating = false;
      minPadding = Vector2.zero;
      maxPadding = Vector2.zero;
      this.padding = new Vector2(padding, padding);
      Refresh();
    }

    /// <summary>
    /// Pulsing padding: for example, min 0 and max 20 on a 100×40 parent swing the frame between
    /// 100×40 and 120×60, 0.5 s each way.
    /// </summary>
    public void SetPadding(float minPadding, float maxPadding) {
      isAnimating = true;
      this.minPadding = new Vector2(minPadding, minPadding);
      this.maxPadding = new Vector2(maxPadding, maxPadding);
      Refresh();
    }

    /// <summary>
    /// The offset is only stored; it takes effect on the next Refresh.
    /// </summary>
    public void SetOffset(Vector2 offset) {
      this.offset = offset;
    }

    public override void Refresh() {
      base.Refresh();
      Vector2 minSize = minPadding + new Vector2(rect.width, rect.height);
      Vector2 maxSize = maxPadding + new Vector2(rect.width, rect.height);
      Vector2 normalSize = padding + new Vector2(rect.width, rect.height);

      rectTransform.anchoredPosition = offset;

      // The first pulse starts at the minimum size and yoyos to the maximum indefinitely.
      if (isAnimating && sizeDeltaTweener == null) {
        rectTransform.localScale = Vector2.one;
        rectTransform.sizeDelta = minSize;
        sizeDeltaTweener = rectTransform.DOSizeDelta(maxSize, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
      } else if (isAnimating && sizeDeltaTweener != null) {
        // Later refreshes while pulsing retarget the existing tween instead of creating a new one.
        sizeDeltaTweener.ChangeValues(minSize, maxSize, 0.5f);
      } else if (!isAnimating && sizeDeltaTweener != null) {
        // Leaving pulse mode kills the tween and snaps the frame to the fixed size.
        sizeDeltaTweener.Kill();
        sizeDeltaTweener = null;
        rectTransform.sizeDelta = normalSize;
      }

      if (!isAnimating) {
        rectTransform.localScale = Vector2.one;
        rectTransform.sizeDelta = normalSize;
      }
    }

    private void ViewSwitch(GameObject target, GameObject selected) {
      // Only objects whose state must change are toggled, so SetActive is not called redundantly.
      if (target.activeSelf && target != selected) {
        target.SetActive(false);
      } else if (!target.activeSelf && target == selected) {
        target.SetActive(true);
      }
    }

    public override void Clear()
    {
      // Killing the pulse tween and nulling it makes the next Refresh start a fresh one if pulsing
      // is requested.
      if (sizeDeltaTweener != null) {
        sizeDeltaTweener.Kill();
        sizeDeltaTweener = null;
      }
    }
    #endregion
  }
}
