/*
 * Shows one building in the camp and places it by its Slot, where setting Slot triggers a refresh.
 * The first refresh with animateBuildings set hides the image and runs the Smoke coroutine once.
 */
using System.Collections;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;
using OblaVan;

namespace DriftwoodIsland
{
	// --- VIEW ---
	public class CampItemView : BasicLocationView<DriftwoodIsland.Data.Build>
	{
		private bool didAnimate;
		public bool animateBuildings = true;
		public Image image;
		protected Slot slot;

		public Slot Slot
		{
			get { return slot; }
			set
			{
				slot = value;
				Refresh();
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			
			AnimationView animation = GetComponent<AnimationView>();
			// The AnimationView is enabled only for the "build_campfire" icon.
			animation.enabled = model.IconInfo.IconId == "build_campfire";
			
			if (image.sprite != Collection.GetIcon(model.IconInfo.IconId))
			{
				image.sprite = Collection.GetIcon(model.IconInfo.IconId);
				if (image.sprite == null) {
					return;
				}
				image.SetNativeSizeFromSprite(image.sprite);
				// The image is offset by its sprite's pivot, so the pivot sits at the view's
				// origin.
				image.rectTransform.anchoredPosition = new Vector2(-image.sprite.pivot.x, -image.sprite.pivot.y);
			}
			
			if(animateBuildings && !didAnimate)
			{
				image.enabled = false;
				animateBuildings = false;
				didAnimate = true;
				StartCoroutine(Smoke());
			}
			
			if (slot != null)
			{
				// The slot's Y position is raised by 416 before it is applied.
				rectTransform.anchoredPosition = new Vector2(Slot.PosX, 416 + slot.PosY);
			}
		}

		/// <summary>
		/// A CloudAnimation instance is placed on the image, the image is shown after 0.2 s, and
		/// the cloud is destroyed 2.4 s later.
		/// </summary>
		public IEnumerator Smoke()
		{
			GameObject cloudPrefab = Resources.Load<GameObject>("CloudAnimation");
			GameObject cloud = Instantiate(cloudPrefab);
			cloud.transform.SetParent(image.transform, false);
			(cloud.transform as RectTransform).anchoredPosition = Vector2.zero;
			yield return new WaitForSeconds(0.2f);
			image.enabled = true;
			yield return new WaitForSeconds(2.4f);
			Destroy(cloud);
			cloud = null;
			cloudPrefab = null;
			yield return null;
		}
	}
}
