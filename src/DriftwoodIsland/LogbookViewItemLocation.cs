/*
 * Shows a location entry in the logbook: a text line, an optional picture, and a location icon.
 * The picture is a sprite looked up by imageId or, failing that, a pooled character portrait for
 * personId. SetData fills these in and then calls UpdateIcon. UpdateIcon skips the icon when the
 * previous entry already shows the same location, so SetPrevious has to be called before SetData.
 * ShowAnimate slides the icon in from the left while the row's padding eases it into place from
 * the right. Destroy returns the portrait to the pool and releases the icon's tweens and texture.
 */
namespace DriftwoodIsland
{
  using DG.Tweening;

  using DriftwoodIsland.Data;
  using PathologicalGames;
  using TMPro;

  using UnityEngine;
  using UnityEngine.UI;

  using LayoutElement = UnityEngine.UI.LayoutElement;
  using Text = TMPro.TextMeshProUGUI;

  public class LogbookViewItemLocation : LogbookViewItem
  {
    /// <summary>
    /// Must be set before SetData, because UpdateIcon reads it to avoid repeating an icon.
    /// </summary>
    public void SetPrevious(LogbookViewItemLocation PREVIOUS_ITEM)
    {
      this.previousItem = PREVIOUS_ITEM;
    }

    public override void SetData(LogbookView VIEW, LogbookData DATA)
    {
      base.SetData(VIEW, DATA);

      this.text.text = this.data.text;
      this.text.fontSize = 8f * Game.viewScaleCorrection;

      // imageId takes precedence over personId; with neither, the picture slot is hidden.
      if (this.data.imageId != null) {
        this.image.gameObject.SetActive(true);

        var imageSprite = Collection.GetIcon<string>(this.data.imageId);
        if (imageSprite != null) {
          this.image.enabled = true;
          this.image.overrideSprite = imageSprite;

          var layoutElement = this.image.GetComponent<LayoutElement>();
          // The layout gets the sprite's pixel size as its minimum; a preferred height of -1
          // leaves the height to that minimum.
          layoutElement.preferredWidth = layoutElement.minWidth =  this.image.overrideSprite.rect.width;
          layoutElement.minHeight = this.image.overrideSprite.rect.height;
          layoutElement.preferredHeight = -1f;
        } else {
          // An unknown id keeps the object active but turns off its Image component.
          this.image.enabled = false;
        }
      } else if (this.data.personId != null) {
        this.image.gameObject.SetActive(true);
        // The Image component itself is turned off so that only the portrait, parented under it,
        // is drawn.
        this.image.enabled = false;

        this.character = PoolManager.Pools["views"].Spawn("CharacterView", this.image.transform).GetComponent<CharacterView>();
        this.character.Init();
        this.character.Person = Collection.GetObject<Person>(data.personId);
        var rectTransform = this.character.transform as RectTransform;
        rectTransform.localScale = Vector3.one;
        // The portrait is pinned at bottom-centre of the slot, at unit scale.
        rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 0f);
        rectTransform.anchoredPosition = Vector2.zero;
        var layoutElement = this.image.GetComponent<LayoutElement>();
        // The slot's layout size is copied from the portrait's own layout element.
        layoutElement.preferredWidth = layoutElement.minWidth = this.character.layoutElement.preferredWidth;
        layoutElement.preferredHeight = layoutElement.minHeight = this.character.layoutElement.preferredHeight;
      } else {
        this.image.gameObject.SetActive(false);
      }

      this.UpdateIcon();
    }

    #region viewItem
    protected override void ShowAnimate(float DELAY)
    {
      float duration = 0.4f;
      float delay    = DELAY;

      // The icon starts 50 units left and returns to 0 in 0.24 s. The view's start hook and OnShow
      // are attached to this tween.
      this.icon.anchoredPosition = new Vector2(-50, this.icon.anchoredPosition.y);
      this.icon.DOAnchorPos(
        new Vector2(0f, this.icon.anchoredPosition.y), 
        duration * 0.6f
        )
        .SetDelay(delay)
        .SetEase(Ease.OutBack)
        .OnStart(this.view.OnShowAnimationStart)
        .OnComplete(this.OnShow);

      int progressBarWidth = Mathf.CeilToInt((this.view.transform as RectTransform).rect.width) + 1;
      // For a 200-wide view this gives 201, so the padding runs from (201, -163) to (38, 0).
      this.layout.padding = new RectOffset(progressBarWidth, -progressBarWidth + 38, 0, 0);
      this.showTween = DOTween.To(() => this.layout.padding, (RectOffset R) => this.layout.padding = R, new RectOffset(38, 0, 0, 0), duration).
      SetDelay(delay).
      SetEase(Ease.OutBack);
    }
    #endregion

    public void UpdateIcon()
    {
      // Hidden by default; it is shown only on the branches that assign a texture region.
      this.icon.gameObject.SetActive(false);
      if (this.data.location == null) {
        return;
      }

      // A run of entries at the same location shows the icon only on the first.
      if (this.previousItem != null && this.previousItem.IsSameIcon(this)) {
        return;
      }

      Explore explore = this.data.location as Explore;
      if (explore != null) {
        // Explore locations crop a fixed 40x40 area out of the view's texture map at the slot's
        // position.
        this.iconImage.rectTransform.sizeDelta = new Vector2(40, 40);
        Vector2 defaultSize = this.iconImage.rectTransform.sizeDelta;
        float textureWidth  = this.view.textureMap.width;
        float textureHeight = this.view.textureMap.height;

        Slot slot = explore.GetSlotBySlotId();
        if (slot != null) {
          this.iconImage.texture = this.view.textureMap;
          // UVs are fractions of the map, with y flipped from the top. For PosX = 99.2 on a
          // 512-wide map, x = 100 / 512 ≈ 0.195.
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
        // The longer side becomes 40, e.g. a 30x60 region becomes 20x40.
        if (region.width > region.height)
          this.iconImage.rectTransform.sizeDelta = new Vector2(40, (40 * region.height) / region.width);
        else
          this.iconImage.rectTransform.sizeDelta = new Vector2((40 * region.width) / region.height, 40);

        // Pixel rect to normalised UVs within the sprite's texture.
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
      // Only a non-null location equal under == counts as a match; two null locations do not.
      if (this.data.location != null && this.data.location == ITEM.data.location) {
        return true;
      }

      return false;
    }

    #region  LogbookViewItem
    public override void Destroy()
    {
      SpawnPool pool = null;
      PoolManager.Pools.TryGetValue("views", out pool);
      if (this.character != null) {
        // The portrait is cleared before it goes back to the pool, or is destroyed outright if the
        // pool is missing.
        this.character.Clear();
        if (pool != null) {
          pool.Despawn(this.character.transform);
        } else {
          Destroy(this.character.gameObject);
        }

        this.character = null;
      }

      if (this.icon != null) {
        this.icon.DOKill(false);
      }

      if (this.iconImage != null) {
        // Dropping the texture reference keeps a pooled entry from holding on to the map or sprite
        // texture.
        this.iconImage.texture = null;
      }

      base.Destroy();
    }
    #endregion

    #region serialized
    [SerializeField]
    private LayoutGroup layout = null;
    [SerializeField]
    private RectTransform icon = null;
    [SerializeField]
    private RawImage iconImage = null;
    [SerializeField]
    private TMPro.TextMeshProUGUI text    = null;
    [SerializeField]
    private UnityEngine.UI.Image image    = null;
    #endregion

    /// <summary>
    /// Spawned only on the personId branch of SetData; otherwise it stays null.
    /// </summary>
    private CharacterView character;
    private LogbookViewItemLocation previousItem;
  }
}
