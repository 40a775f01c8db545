/*
 * Shows a Resource model's icon, an animated amount and a fill bar. OnModelChange swaps the icon
 * and sizes it to the sprite. Init binds the StatAnimator's update callback and draws once.
 * Refresh passes the model's amount to the animator as Change, and each animator update then calls
 * UpdateValues.
 */
using System;

using DG.Tweening;


using TMPro;

using UnityEngine;
using UnityEngine.UI;


using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland
{
  public class ResourceView : ContainerView<Resource>
  {
    [SerializeField]
    public Image icon;
    [SerializeField]
    private TextMeshProUGUI statText;
    [SerializeField]
    private RectTransform bar;
    [SerializeField]
    private StatAnimator statAnimator;

    [SerializeField]
    private ComplexFontColor textColor;
    [SerializeField]
    private ComplexFontColor textColorFull;

    public RectTransform AnimationTarget {
      get { return icon.transform as RectTransform; }
    }

    protected override void OnEnable() {
      base.OnEnable();
    }

    protected override void OnDisable() {
      base.OnDisable();
    }

    public override void OnModelChange()
    {
      base.OnModelChange();

      icon.sprite = Collection.GetIcon<string>(model.IconInfo.IconId);
      DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);
    }


    public override void Init() {
      base.Init();

      // The callback is cleared before subscribing, so calling Init again does not stack duplicate
      // handlers.
      statAnimator.onUpdate = null;
      statAnimator.onUpdate += UpdateValues;

      UpdateValues();
    }

    public override void Refresh() {
      base.Refresh();

      statAnimator.Change = model.Amount.ToParticle();
    }

    /// <summary>
    /// Delay this instance.
    /// </summary>
    public void Delay(float delay) {
      // Sets the animator's delay, which applies to changes passed in by later Refresh calls.
      statAnimator.Delay = delay;
    }

    private void UpdateValues() {
      statText.text = DisplayUtil.ToString(statAnimator.Current, 0, true, false, false);

      bar.anchorMax = new Vector2(statAnimator.Progress, bar.anchorMax.y);

      // Text switches to the full colour once progress reaches 1.
      statText.color = FontManager.Data.GetShaderColor(statAnimator.Progress >= 1f ? textColorFull : textColor);
    }
  }

  public class SmallResourceView : ResourceView
  {
  }
}
