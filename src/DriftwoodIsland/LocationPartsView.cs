/*
 * Shows the parts a location needs, in one of two modes. Setting Parts calls Refresh. Refresh
 * picks bar mode for a single part whose maximum rounds above 1, showing a progress bar with held
 * and needed counts. Any other list, including null or empty, uses slot mode, with one icon for
 * each part. When canAnimate is set, Refresh then slides the view in to x = 0 if it has parts and
 * may show cost or unknown items, and otherwise slides it out by its own width.
 */
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;


using TMPro;

using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
  /// <summary>
  /// Display the parts needed to start restoring the location.
  /// </summary>
  public partial class LocationPartsView : BasicView
  {
    /// <summary>
    /// Cached in Awake and used as the target of the slide tween.
    /// </summary>
    protected RectTransform rectTransform;

    protected List<ItemAmount> parts;

    #region Parts
    [Header("Part Slots")]
    [SerializeField]
    protected RectTransform partContainer;
    [SerializeField]
    protected Sprite noSprite;
    [SerializeField]
    protected Sprite hiddenSprite;
    [SerializeField]
    protected Sprite shownSprite;
    [SerializeField]
    protected Sprite unknownSprite;

    [SerializeField]
    protected bool canShowCost;
    [SerializeField]
    protected bool canShowUnknown;
    [SerializeField]
    protected bool canAnimate;
    [SerializeField]
    protected bool canShowPopups;
    /// <summary>
    /// Set by whichever refresh mode ran; it decides whether the view slides in or out.
    /// </summary>
    protected bool hasParts;

    [SerializeField]
    protected List<Image> slotImages;
    [SerializeField]
    protected List<Button> slotButtons;
    #endregion

    #region Bar
    [Header("Part Bars")]
    [SerializeField]
    protected RectTransform barContainer;
    [SerializeField]
    protected Image bar;
    [SerializeField]
    protected TextMeshProUGUI leftText;
    [SerializeField]
    protected TextMeshProUGUI rightText;

    [SerializeField]
    private ComplexFontColor missingColor;
    [SerializeField]
    private ComplexFontColor fullColor;
    #endregion

    /// <summary>
    /// Gets or sets the amounts of parts to display.
    /// </summary>
    /// <value>The parts.</value>
    public List<ItemAmount> Parts {
      get { return parts; }
      set {
        parts = value;
        Refresh();
      }
    }

    #region Unity Methods
    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
      rectTransform = transform as RectTransform;
    }
    #endregion

    #region SE
    protected void ShowPopup(int elementIndex) {

    }
    #endregion

    #region Methods
    void RefreshBar() {
      // Only the first part is read, which holds because Refresh sends only single-part lists
      // here.
      ItemAmount part = parts[0];

      if (!barContainer.gameObject.activeSelf) {
        barContainer.gameObject.SetActive(true);
      }
      if (partContainer.gameObject.activeSelf) {
        partContainer.gameObject.SetActive(false);
      }

      // For example, 3 held of 5 gives a fill of 0.6, a left text of "3", a right text of "/5" and
      // the missing colour. 7 held of 5 clamps the fill to 1, Min caps the left text at "5", and
      // the text takes the full colour.
      bar.fillAmount = Mathf.Clamp(part.Item.Amount.Current / part.Max, 0, 1);
      leftText.text = Mathf.RoundToInt(Mathf.Min(part.Max, part.Item.Amount.Current)).ToString();
      rightText.text = string.Format("/{0}", Mathf.RoundToInt(part.Max).ToString());
      // Approximately avoids a float-equality miss when the fill is exactly full.
      leftText.color = FontManager.Data.GetShaderColor(Mathf.Approximately(bar.fillAmount, 1) ? fullColor : missingColor);
      rightText.color = FontManager.Data.GetShaderColor(fullColor);

      hasParts = true;
    }

    void RefreshParts() {
      // Slot mode: one slot for each part, the bar hidden. A held part shows shownSprite, a
      // missing one unknownSprite (when canShowUnknown) or hiddenSprite; spare slots noSprite.
      if (barContainer.gameObject.activeSelf) {
        barContainer.gameObject.SetActive(false);
      }
      if (!partContainer.gameObject.activeSelf) {
        partContainer.gameObject.SetActive(true);
      }

      int count = parts == null ? 0 : parts.Count;
      // The loop runs over the slot images, so any parts beyond the last slot are not shown.
      for (int i = 0; i < slotImages.Count; i++) {
        Sprite sprite = noSprite;
        if (i < count) {
          bool held = parts[i].Item.Amount.Current >= parts[i].Max;
          sprite = held ? shownSprite : (canShowUnknown ? unknownSprite : hiddenSprite);
        }
        slotImages[i].sprite = sprite;
        if (i < slotButtons.Count) {
          // A slot's button is clickable only when popups are allowed and the slot holds a part.
          slotButtons[i].interactable = canShowPopups && i < count;
        }
      }

      hasParts = count > 0;
    }

    /// <summary>
    /// Refresh this instance.
    /// </summary>
    public override void Refresh()
    {
      base.Refresh();

      // For example, one part with a maximum of 4 uses the bar. A maximum of 1, or 1.4 (which
      // rounds to 1), uses slots, as does any list of two or more parts.
      if (parts != null && parts.Count == 1 && Mathf.RoundToInt(parts[0].Max) > 1) {
        RefreshBar();
      } else {
        RefreshParts();
      }

      if (canAnimate) {
        // A running slide is killed first so the new tween does not fight the old one.
        if (DOTween.IsTweening(rectTransform)) {
          rectTransform.DOKill();
        }
        if (hasParts && (canShowUnknown || canShowCost)) {
          rectTransform.DOAnchorPosX(0f, 0.3f).SetEase(Ease.OutQuad);
        } else {
          // With nothing to show, the view moves left by its full width.
          rectTransform.DOAnchorPosX(-rectTransform.rect.width, 0.3f).SetEase(Ease.OutQuad);
        }
      }
    }
    #endregion
  }
}
