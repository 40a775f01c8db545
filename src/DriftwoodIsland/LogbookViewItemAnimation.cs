/*
 * Shows one logbook entry that can carry a text line, an animation prefab loaded from Resources,
 * and a location icon. SetData fills the text, instantiates the prefab named by data.animationId,
 * and stretches it into storyHolder. It then calls UpdateIcon, which crops the icon either from
 * the view's shared texture map or from a location sprite. ShowAnimate slides the icon in from the
 * left while the row's padding tweens the content into place from the right. Destroy removes the
 * prefab instance, stops icon tweens, drops the icon texture and defers to the base.
 */
namespace DriftwoodIsland
{
  using DG.Tweening;

  using DriftwoodIsland.Data;

  using TMPro;

  using UnityEngine;
  using UnityEngine.UI;

  using LayoutElement = UnityEngine.UI.LayoutElement;

  public class LogbookViewItemAnimation : LogbookViewItem
  {
    public override void SetData(LogbookView VIEW, LogbookData DATA)
    {
      base.SetData(VIEW, DATA);

      // A null text hides the label entirely instead of showing an empty line.
      if (data.text == null) {
        this.text.gameObject.SetActive(false);
      } else {
        // The base size of 8 is scaled per device, e.g. a correction of 1.5 gives 12.
        this.text.fontSize = 8f * Game.viewScaleCorrection;

        this.text.gameObject.SetActive(true);
        this.text.text = data.text;
      }

      // Both early returns here also skip UpdateIcon at the end of the method.
      if (data.animationId == null) {
        return;
      }

      // data.animationId is used directly as a Resources path; a missing asset leaves the entry
      // without an animation.
      var prefab = Resources.Load<GameObject>(data.animationId);
      if (prefab == null) {
        return;
      }

      this.anim = Instantiate(prefab).transform as RectTransform;
      this.anim.SetParent(this.storyHolder.transform, false);
      // The holder height is read from the prefab's own rect before the anchors are stretched;
      // read afterwards it would just mirror the holder's own size.
      this.storyHolder.preferredHeight = this.anim.rect.height;
      this.anim.anchoredPosition = Vector2.zero;
      this.anim.anchorMin = Vector2.zero;
      this.anim.anchorMax = Vector2.one;
      this.anim.sizeDelta = Vector2.zero;

      this.UpdateIcon();
    }

    #region viewItem
    protected override void ShowAnimate(float DELAY)
    {
      float duration = 0.4f;
      float delay = DELAY;

      // The icon starts 50 units left and returns to x = 0 over 0.24 s (0.6 of 0.4). The view is
      // told when this tween starts, and OnShow runs when it completes.
      this.icon.anchoredPosition = new Vector2(-50, this.icon.anchoredPosition.y);
      this.icon.DOAnchorPos(
        new Vector2(0f, this.icon.anchoredPosition.y), 
        duration * 0.6f
        )
        .SetDelay(delay)
        .SetEase(Ease.OutBack)
        .OnStart(this.view.OnShowAnimationStart)
        .OnComplete(this.OnShow);

      // With a view width of 300.2 this gives 302, so padding starts at (302, -264) and eases to
      // (38, 0), moving the row in from the right edge.
      int progressBarWidth = Mathf.CeilToInt((this.view.transform as RectTransform).rect.width) + 1;
      this.layout.padding = new RectOffset(progressBarWidth, -progressBarWidth + 38, 0, 0);
      this.showTween = DOTween.To(() => this.layout.padding, (RectOffset R) => this.layout.padding = R, new RectOffset(38, 0, 0, 0), duration).
      SetDelay(delay).
      SetEase(Ease.OutBack);
    }
    #endregion

    /// <summary>
    /// The icon is hidden first and re-enabled only when a texture region was actually assigned.
    /// </summary>
    public void UpdateIcon()
    {
      this.icon.gameObject.SetActive(false);
      if (this.data.location == null) {
        return;
      }

      Explore explore = this.data.location as Explore;
      if (explore != null) {
        // Explore locations use a fixed 40x40 window cut from the view's texture map.
        this.iconImage.rectTransform.sizeDelta = new Vector2(40, 40);
        Vector2 defaultSize = this.iconImage.rectTransform.sizeDelta;
        float textureWidth  = this.view.textureMap.width;
        float textureHeight = this.view.textureMap.height;

        Slot slot = explore.GetSlotBySlotId();
        if (slot != null) {
          this.iconImage.texture = this.view.textureMap;
          // UVs are normalised by the texture size and measured from the bottom. For a 1024-high
          // map and PosY = -100, y = 1 + ceil(-140) / 1024 ≈ 0.863.
          this.iconImage.uvRect = new Rect(
            Mathf.Ceil(slot.PosX) / textureWidth,
            1.0f + Mathf.Ceil(slot.PosY - defaultSize.y) / textureHeight,
            defaultSize.x / textureWidth,
            defaultSize.y / textureHeight);
          this.icon.gameObject.SetActive(true);
        }
      } else {
        var sprite = Collection.GetIcon<Location>(this.data.location);
        if (sprite == null) {
          return;
        }

        this.iconImage.texture = sprite.texture;

        Rect region = sprite.textureRect;
        // The longer side is fitted to 40, e.g. an 80x40 region becomes 40x20.
        if (region.width > region.height)
          this.iconImage.rectTransform.sizeDelta = new Vector2(40, (40 * region.height) / region.width);
        else
          this.iconImage.rectTransform.sizeDelta = new Vector2((40 * region.width) / region.height, 40);

        // Converts the sprite's pixel rect into 0..1 UV coordinates within its texture.
        region.x /= sprite.texture.width;
        region.y /= sprite.texture.height;
        region.width  /= sprite.texture.width;
        region.height /= sprite.texture.height;
        this.iconImage.uvRect = region;
        this.icon.gameObject.SetActive(true);
      }
    }

    public virtual bool IsSameIcon(LogbookViewItemLocation ITEM)
    {
      // True only when both entries have a non-null location that compares equal with ==.
      if (this.data.location != null && this.data.location == ITEM.data.location) {
        return true;
      }

      return false;
    }

    #region  LogbookViewItem
    public override void Destroy()
    {
      if (this.anim != null) {
        // The instance is destroyed at once, so UnloadUnusedAssets can free the prefab's assets in
        // the same call.
        DestroyImmediate(this.anim.gameObject);
        this.anim = null;

        Resources.UnloadUnusedAssets();
      }

      if (this.icon != null) {
        // Passing false stops running icon tweens without jumping them to their end values.
        this.icon.DOKill(false);
      }

      if (this.iconImage != null) {
        this.iconImage.texture = null;
      }

      base.Destroy();
    }
    #endregion

    #region serialized
    [SerializeField]
    private LayoutGroup layout = null;
    [SerializeField]
    private LayoutElement storyHolder = null;
    [SerializeField]
    private TextMeshProUGUI text    = null;
    [SerializeField]
    private RectTransform icon      = null;
    [SerializeField]
    private RawImage iconImage      = null;
    #endregion

    /// <summary>
    /// The instantiated animation root, or null when the entry has none.
    /// </summary>
    private RectTransform anim;
  }
}
