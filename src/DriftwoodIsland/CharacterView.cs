/*
 * Builds a layered character portrait from a Person and resizes itself to fit the parts that are
 * showing. Refresh picks sprites either from the person's look info (body, head, hair, hands,
 * tool, hat) or from a single icon in body-only mode, then assigns them to the Image layers. Each
 * layer is placed so its pivot lines up with a reference point taken from the body pivot, and the
 * tool's draw order is set from its layout. The container and layout element are then sized to the
 * bounding box of the active parts. Init resets sprites, tints and scales so the view can be
 * reused, and TakeDamage flashes a tint on every layer that has a sprite.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
	public class CharacterView : BasicView
	{
		protected Person person;
		/// <summary>
		/// Assigning the same reference again does nothing; any other value, including null,
		/// triggers a full Refresh.
		/// </summary>
		public Person Person{ 
			get{ return person; }
			set{
				if (person == value)
					return;
				person = value;
				Refresh ();
			}
		}
		/// <summary>
		/// When set, the layout pass below also runs with no person, using whatever sprites are
		/// already in the fields.
		/// </summary>
		[SerializeField, Header ("Testing")]
		protected bool forceDefaultSprites;
		[SerializeField]
		protected bool bodyOnly;

		[Header ("Positioning")]
		[SerializeField]
		protected RectTransform containerRectTransform;
		[SerializeField]
		public LayoutElement layoutElement;

		[Header ("Body Sprites")]
		[SerializeField]
		protected Sprite bodySprite;
		[SerializeField]
		protected Sprite headSprite;
		[SerializeField]
		protected Sprite hairSprite;
		[SerializeField]
		protected Sprite normalHandSprite;
		[SerializeField]
		protected Sprite toolHandSprite;
		[SerializeField]
		protected Sprite toolSprite;
		[SerializeField]
		protected Sprite hatSprite;
		protected ItemLayout toolLayout;
		protected ItemLayout hatLayout;

		[SerializeField,Header ("Body Images")]
		protected Image bodyImage;
		[SerializeField]
		protected Image headImage;
		[SerializeField]
		protected Image headWithHat;
		[SerializeField]
		protected Image handImage;
		[SerializeField]
		protected Image toolImage;
		[SerializeField]
		protected Image hatImage;

		[SerializeField,Header ("Damage Effect")]
		protected Color takeDamageColor;

		public RectTransform rectTransform;

		/// <summary>
		/// Caches its own RectTransform before the base initialization runs.
		/// </summary>
		protected override void Awake () {
			rectTransform = transform as RectTransform;
			base.Awake ();
		}
		/// <summary>
		/// Clears the person and every sprite field, and returns each layer to white at unit scale
		/// so that no leftover tint or scale carries into the next use.
		/// </summary>
		public override void Init()
		{
			person = null;

			bodySprite = null;
			headSprite = null;
			hairSprite = null;
			normalHandSprite = null;
			toolHandSprite = null;
			toolSprite = null;
			hatSprite = null;

			bodyImage.color = Color.white;
			bodyImage.rectTransform.localScale = Vector2.one;
			headImage.color = Color.white;
			headImage.rectTransform.localScale = Vector2.one;
			headWithHat.color = Color.white;
			headWithHat.rectTransform.localScale = Vector2.one;
			handImage.color = Color.white;
			handImage.rectTransform.localScale = Vector2.one;
			toolImage.color = Color.white;
			toolImage.rectTransform.localScale = Vector2.one;
			hatImage.color = Color.white;
			hatImage.rectTransform.localScale = Vector2.one;
		}
			
		public void TakeDamage()
		{			
			TakeDamage (bodyImage);
			TakeDamage (headImage);
			TakeDamage (headWithHat);
			TakeDamage (handImage);
			TakeDamage (toolImage);
			TakeDamage (hatImage);

			Shake ();
		}
		/// <summary>
		/// Layers without a sprite are skipped. Setting the colour to white first and killing
		/// running tweens lets a repeated hit restart cleanly, and From() animates from the damage
		/// colour back to white over half a second.
		/// </summary>
		private void TakeDamage(Image target)
		{
			if (target.sprite != null) {
				target.color = Color.white;
				target.DOKill (false);
				target.DOColor (takeDamageColor, 0.5f).From ().SetEase (Ease.OutSine);
			}
		}
		private void Shake()
		{
		}
		public override void Refresh()
		{
			base.Refresh ();

			// With no person, the sprite fields keep whatever they already hold, such as defaults
			// assigned in the inspector.
			if (person != null) {
				if(person.LookInfo != null){
					bodyOnly = false;
					bodySprite = Collection.GetIcon (person.LookInfo.BodyIconId);
					headSprite = Collection.GetIcon (person.LookInfo.HeadIconId);
					hairSprite = Collection.GetIcon (person.LookInfo.HairIconId);
					toolHandSprite = Collection.GetIcon (person.LookInfo.ArmEquipedIconId);
					normalHandSprite = Collection.GetIcon (person.LookInfo.ArmNotEquipedIconId);
					// Without a tool or hat, the sprite is cleared and the layout falls back to
					// Default, so no sprite from the last person remains.
					if(person.Equipment.Tool != null) {
						toolSprite = Collection.GetIcon (person.Equipment.Tool.IconInfo.IconId);
						toolLayout = person.Equipment.Tool.Layout;
					}
					else {
						toolSprite = null;
						toolLayout = ItemLayout.Default;
					}
					if(person.Equipment.Hat != null) {
						hatSprite = Collection.GetIcon (person.Equipment.Hat.IconInfo.IconId);
						hatLayout = person.Equipment.Hat.Layout;
					}
					else {
						hatSprite = null;
						hatLayout = ItemLayout.Default;
					}
				}
				else if(person.IconInfo != null){
					// Only the body sprite is set here; the other layers are hidden below because
					// bodyOnly is true.
					bodyOnly = true;
					bodySprite = Collection.GetIcon (person.IconInfo.IconId);
					headSprite = null;
					hairSprite = null;
					toolHandSprite = null;
					normalHandSprite = null;
				}
			}

			// Each layer shows only when it has a sprite. Every layer except the body also needs
			// bodyOnly to be false. Each is sized to its sprite's native size.
			bodyImage.sprite = bodySprite;
			bodyImage.gameObject.SetActive (bodyImage.sprite != null);
			DisplayUtil.SetNativeSizeFromSprite (bodyImage, bodyImage.sprite);

			headImage.sprite = headSprite;
			headImage.gameObject.SetActive (headImage.sprite != null && ! bodyOnly);
			DisplayUtil.SetNativeSizeFromSprite (headImage, headImage.sprite);

			headWithHat.sprite = hairSprite;
			headWithHat.gameObject.SetActive (headWithHat.sprite != null && ! bodyOnly);
			DisplayUtil.SetNativeSizeFromSprite (headWithHat, headWithHat.sprite);

			hatImage.sprite = hatSprite;
			hatImage.gameObject.SetActive (hatImage.sprite != null && ! bodyOnly);
			DisplayUtil.SetNativeSizeFromSprite (hatImage, hatImage.sprite);

			toolImage.sprite = toolSprite;
			toolImage.gameObject.SetActive (toolImage.sprite != null && ! bodyOnly);
			DisplayUtil.SetNativeSizeFromSprite (toolImage, toolImage.sprite);

			// The hand pose depends on whether a tool sprite is actually showing.
			handImage.sprite = (toolImage.sprite != null) ? toolHandSprite : normalHandSprite;
			handImage.gameObject.SetActive (handImage.sprite != null && ! bodyOnly);
			DisplayUtil.SetNativeSizeFromSprite (handImage, handImage.sprite);

			// Positioning runs only for look-based persons, or for forced defaults when not in
			// body-only mode.
			if ((forceDefaultSprites && !bodyOnly) || (person != null && person.LookInfo != null)) {
				//positioning assumes everyone IS a person with a look
				if (bodyImage.sprite != null) {
					// The body sits at the origin, and its pivot shifted by the mask offsets
					// becomes the shared anchor. For example, a pivot of (40,10) gives a bodyRef
					// of (48,12).
					bodyRef = bodyImage.sprite.pivot;
					bodyRef = new Vector2 (bodyRef.x + BODY_MASK_DIFF_X, bodyRef.y + BODY_MASK_DIFF_Y);
					bodyImage.gameObject.SetActive (true);

					bodyImage.rectTransform.anchoredPosition = Vector2.zero;
				}
				else {
					bodyImage.gameObject.SetActive (false);
				}

				// Each part is placed at bodyRef minus its own pivot so its pivot lands on the
				// anchor. handRef keeps its previous value when this block is skipped.
				if (toolHandSprite != null && handImage != null && handImage.sprite != null) {
					handRef = new Vector2(handImage.sprite.pivot.x,handImage.sprite.pivot.y);
					handImage.rectTransform.anchoredPosition = bodyRef - handRef;
				}
				if (toolImage != null && toolImage.sprite != null) {
					toolRef = toolImage.sprite.pivot;
					// For example, a tool pivot of (10,5), a handRef.x of 20 and a tool-hand width
					// of 24 give a toolRef of (36,37).
					toolRef = new Vector2(toolRef.x + 30 + handRef.x-toolHandSprite.rect.width, toolRef.y + 32);

					toolImage.rectTransform.anchoredPosition = bodyRef - toolRef;
				}

				//SORTING
				if (toolImage.sprite != null && handImage.sprite != null) {

					toolImage.gameObject.SetActive (true);
					// The sibling index sets draw order among the image children, and later
					// siblings draw on top. AboveBody moves the tool higher than Default does.
					if (toolLayout == ItemLayout.Default) {
						toolImage.transform.SetSiblingIndex (1);
					} else if (toolLayout == ItemLayout.AboveBody) {
						toolImage.transform.SetSiblingIndex (4);
					}
				} else {
					toolImage.gameObject.SetActive (false);
				}
				if (hatImage.sprite != null) {
					hatImage.gameObject.SetActive (true);
				} else {
					hatImage.gameObject.SetActive (false);
				}

				
				// With a hat, the head anchor takes the hair pivot's x and is lowered by the
				// standard head height minus both pivot heights. For example, with a head pivot y
				// of 20 and a hair pivot y of 30, y becomes 20 - (67 - 30 - 20) = 3.
				if (headSprite != null) {
					headRefBody = headSprite.pivot;
					if (hatSprite != null) {
						headRefBody.x = hairSprite.pivot.x;
						headRefBody.y = headRefBody.y - (HEAD_STANDARD_HEIGHT - Mathf.Abs (hairSprite.pivot.y) - Mathf.Abs (headSprite.pivot.y));
					}
				}
				if (hairSprite != null) {
					headRefHat = hairSprite.pivot;
				}

				// Only one head layer stays visible: the hair layer when a hat is worn, and the
				// plain head otherwise.
				if (hatSprite != null) {
					//GUY WITH HAT ON
					if (headWithHat != null && bodyImage != null && bodyImage.sprite != null && headWithHat.sprite != null) {
						headWithHat.rectTransform.anchoredPosition = bodyRef - headRefBody;
						headWithHat.gameObject.SetActive (true);
					}
					headImage.gameObject.SetActive (false);
				} else {
					if (headImage != null && bodyImage != null && bodyImage.sprite != null && headImage.sprite != null) {
						headImage.rectTransform.anchoredPosition = bodyRef - headRefBody;
						headImage.gameObject.SetActive (true);
					}
					headWithHat.gameObject.SetActive (false);
				}

				// The hat is placed relative to the hair layer's position. The parity of the hair
				// width (width % 2, which is 1 for odd widths) shifts it right by one and narrows
				// it by one, so a hair width of 33 moves the hat 1 unit right and makes it 1 unit
				// narrower.
				if (hatImage != null && hatImage.sprite != null) {
					//this is great info to remember, for how to position things relative to what you want them to be on
					hatRef = hatSprite.pivot;
					hatRef.x = headRefHat.x - hatRef.x + hairSprite.rect.width % 2f;
					hatRef.y = headRefHat.y - hatRef.y;

					hatRef.x += headWithHat.rectTransform.anchoredPosition.x;
					hatRef.y += headWithHat.rectTransform.anchoredPosition.y;

					hatImage.rectTransform.sizeDelta = new Vector2 (hatSprite.rect.width - hairSprite.rect.width % 2f, hatSprite.rect.height);
					hatImage.rectTransform.anchoredPosition = hatRef;

				}
			}

			// Width is measured from the body, hand and tool, and height from these plus both head
			// layers. The hat counts toward neither. Distinct merges the shared entries so each
			// image is visited once.
			List<Image> bodyGroup = new List<Image> () {
				bodyImage, handImage, toolImage
			};
			List<Image> heightGroup = new List<Image> () {
				headImage, headWithHat, bodyImage, handImage, toolImage
			};
			List<Image> parts = bodyGroup.ToList ().Concat (heightGroup.ToList ()).Distinct ().ToList ();
			// The rectangle starts inverted so that the first active part sets its bounds. For
			// example, a body at x 0 with width 50 and a hand at x -10 with width 20 give a width
			// of 60.
			Rect r = Rect.MinMaxRect(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
			for (int i = 0; i < parts.Count; i++) {
				if (!parts [i].gameObject.activeSelf)
					continue;

				//width range - orderly from left to right
				if (bodyGroup.Contains (parts [i]) && parts [i].gameObject.activeSelf) {
					r.xMin = Mathf.Min (parts [i].rectTransform.anchoredPosition.x , r.xMin);
					r.xMax = Mathf.Max (parts [i].rectTransform.anchoredPosition.x + parts [i].rectTransform.rect.width, r.xMax);
				}
			
				//height range - orderly from head to hands
				if (heightGroup.Contains (parts [i]) && parts [i].gameObject.activeSelf) {
					r.yMin = Mathf.Min (parts [i].rectTransform.anchoredPosition.y, r.yMin);
					r.yMax = Mathf.Max (parts [i].rectTransform.anchoredPosition.y + parts [i].rectTransform.rect.height, r.yMax);
				} 
			}

			containerRectTransform.sizeDelta = new Vector2 (r.width, r.height);
			layoutElement.preferredHeight = r.height;
			layoutElement.preferredWidth = r.width;
		}
		/// <summary>
		/// These anchors are fields, so a value that is not recomputed in a refresh keeps its
		/// earlier value.
		/// </summary>
		protected Vector2 bodyRef, headRefBody, headRefHat, hatRef, handRef, toolRef;
		private const float HEAD_STANDARD_HEIGHT = 67;
		private const float BODY_MASK_DIFF_X = 8, BODY_MASK_DIFF_Y = 2;


		/// <summary>
		/// Only the person is dropped here; the sprite fields and the images keep their state until
		/// Init or Refresh.
		/// </summary>
		public override void Clear()
		{
			base.Clear ();
			person = null;
		}

	}
}
