/*
 * Moves a track image and prints a percentage for a fraction given to UpdateTrack.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class EssenceStatView : StatView
	{
		private const float tenPercentBlock = 5f;

		protected RectTransform rectTransform;

		public RectTransform trackTransform;

		protected override void Awake()
		{
			base.Awake();

			rectTransform = transform as RectTransform;
		}

		public void UpdateTrack(float percent)
		{
			// The track moves in whole tenths. For percent 0.37, units floors to 3, so the track
			// sits at y = 50 − 3 × 5 = 35, while the label reads 37%.
			float units = Mathf.Floor(percent * 10);
			trackTransform.anchoredPosition = new Vector2(0, 50 - (units * tenPercentBlock));
			statText.text = String.Format("{0:0.#}%", percent * 100);
		}

		public override void Refresh()
		{
			base.Refresh();
		}
	}
}
