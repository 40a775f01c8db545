/*
 * Tints a bird card's three corner images by rarity before the base person refresh.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland{
	public class PersonBirdView : PersonView
	{
		[SerializeField, Header ("Corners")]
		private Image cornerTR, cornerBR, cornerBL;
		[SerializeField, Space]
		private Sprite cornerEpicBig, cornerRareBig, cornerCommonBig, cornerEpicSmall, cornerRareSmall, cornerCommonSmall;
		public override void Refresh(){
			// Nothing happens with no model. Rarities other than these three leave the corner
			// sprites as they were.
			if (model == null) return;
			var bird = model as Bird;

			switch (bird.Rarity) {
			case RarityType.RARITY_COMMON: 
				// The top-right corner gets the big variant and both bottom corners get the small
				// one. overrideSprite leaves each image's own sprite untouched.
				cornerTR.overrideSprite = cornerCommonBig;
				cornerBR.overrideSprite = cornerCommonSmall;
				cornerBL.overrideSprite = cornerCommonSmall;
				break;
			case RarityType.RARITY_RARE: 
				cornerTR.overrideSprite = cornerRareBig;
				cornerBR.overrideSprite = cornerRareSmall;
				cornerBL.overrideSprite = cornerRareSmall;
				break;
			case RarityType.RARITY_EPIC: 
				cornerTR.overrideSprite = cornerEpicBig;
				cornerBR.overrideSprite = cornerEpicSmall;
				cornerBL.overrideSprite = cornerEpicSmall;
				break;
			}
			base.Refresh ();
		}
	}
}
