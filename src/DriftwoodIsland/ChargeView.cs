/*
 * Shows a charge amount as a bar and a text, and hides the whole object while no charge is set.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class ChargeView : StatView
	{
		protected Amount charge;
		public Amount Charge 
		{ 
			get { return charge; } 
			set { 
				charge = value; 
				// Refresh runs only when a charge exists, so it never reads a null charge.
				bool show = charge != null; 
				if (gameObject.activeSelf != show) 
					gameObject.SetActive (show); 
				if (show) 
					Refresh (); 
			} 
		}

		public override void Refresh () 
		{ 
			base.Refresh ();

			// A Filled image uses fillAmount. Sliced and Tiled images are stretched by moving
			// anchorMax.x to the progress value.
			switch (fullImage.type) {
			case Image.Type.Filled:
				fullImage.fillAmount = charge.Progress ();
				break;
			case Image.Type.Sliced:
			case Image.Type.Tiled:
				//anchorMax manipulation
				fullImage.rectTransform.anchorMax = new Vector2(charge.Progress(), fullImage.rectTransform.anchorMax.y);
				break;
			}

			statText.text = DisplayUtil.ToString (charge.Current, charge.Max);
		}
	}
}
