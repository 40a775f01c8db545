/*
 * Shows energy as a bar whose progress is snapped to whole pixels of the parent width, plus a
 * current/max text.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public class EnergyView : StatView
	{
		protected Energy energy;
		public Energy Energy { get { return energy; } set { energy = value; Refresh (); } }

		public override void Init () {
			base.Init ();
		} 

		public override void Refresh () { 
			base.Refresh ();

			int iWidth = 1;
			switch (fullImage.type) {
			case Image.Type.Filled:
				iWidth = (int)fullImageParent.rect.width;
				// Flooring to the parent's width in pixels means the bar only moves in whole-pixel
				// steps. For example, at a width of 100, a progress of 0.456 becomes 45/100 =
				// 0.45.
				float fProg = Mathf.Floor(energy.Progress() * iWidth) / iWidth;
				// A zero width gives 0/0, which is NaN, and in that case the bar is left
				// unchanged.
				if (!float.IsNaN (fProg)) {
					fullImage.fillAmount = fProg;
				}
				break;
			case Image.Type.Sliced:
			case Image.Type.Tiled:
				//anchorMax manipulation
				iWidth = (int)fullImageParent.rect.width;
				fProg = Mathf.Floor(energy.Progress() * iWidth) / iWidth;
				if (!float.IsNaN (fProg)) {
					fullImage.rectTransform.anchorMax = new Vector2 (fProg, fullImage.rectTransform.anchorMax.y);
				}
				break;
			}

			statText.text = DisplayUtil.ToString (energy.Current, energy.Max);
		}
	}
}
