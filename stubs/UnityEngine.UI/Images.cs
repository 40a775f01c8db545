// Stand-in for UnityEngine.UI (Unity UI): Image and RawImage, holding their sprite or texture and settings.
namespace UnityEngine.UI
{
	/// <summary>
	/// Image and RawImage hold a sprite or texture; mainTexture falls back to the material's
	/// texture and then to the white texture.
	/// </summary>
	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type = Type.Simple;
		[SerializeField] private float m_FillAmount = 1f;
		private Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		// Reads as the sprite in use: the override when set, else the sprite.
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set
			{
				if (m_OverrideSprite == value)
					return;
				m_OverrideSprite = value;
				SetAllDirty();
			}
		}

		/// <summary>
		/// Unlike Unity, which marks the vertices dirty on a change, this setter only stores the
		/// type.
		/// </summary>
		public Type type { get { return m_Type; } set { m_Type = value; } }

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public override Texture mainTexture
		{
			get
			{
				var s = overrideSprite;
				if (s != null)
					return s.texture;
				if (material != null && material.mainTexture != null)
					return material.mainTexture;
				return s_WhiteTexture;
			}
		}

		public float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height : 0f; } }

		// Sizes the rect to the sprite's pixel size, with the anchors collapsed so sizeDelta is the size.
		public override void SetNativeSize()
		{
			var s = overrideSprite;
			if (s == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
			SetAllDirty();
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				if (m_Texture == value)
					return;
				m_Texture = value;
				SetAllDirty();
			}
		}

		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }

		public override Texture mainTexture
		{
			get
			{
				if (m_Texture != null)
					return m_Texture;
				if (material != null && material.mainTexture != null)
					return material.mainTexture;
				return s_WhiteTexture;
			}
		}

		public override void SetNativeSize()
		{
			var tex = mainTexture;
			if (tex == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(Mathf.RoundToInt(tex.width * uvRect.width), Mathf.RoundToInt(tex.height * uvRect.height));
		}
	}
}
