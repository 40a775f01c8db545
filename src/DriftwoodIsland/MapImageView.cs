/*
 * Displays one sprite in an Image and resizes the image rect to the sprite's pixel size each time
 * the Sprite property is set.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using OblaVan;

// Namespace
namespace DriftwoodIsland
{
	public class MapImageView : BasicView
	{
		#region Fields/Properties

		[SerializeField]
		protected Image image;

		protected Sprite sprite;

		public Sprite Sprite
		{
			set
			{
				sprite = value;
				Refresh();
			}
			get
			{
				return sprite;
			}
		}

		#endregion

		#region Rendering

		public override void Refresh()
		{
			base.Refresh();

			image.sprite = sprite;
			// A 128 by 64 sprite rect gives a sizeDelta of (128, 64).
			image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width, image.sprite.rect.height);
		}

		#endregion
	}
}
