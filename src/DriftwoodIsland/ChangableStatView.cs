/*
 * Base for views that show a signed change value. Subclasses set the protected change field and
 * then call Refresh. Refresh picks the positive or negative sprite and color by the sign of
 * change, writes the formatted value to the label, and then runs the base refresh.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
namespace DriftwoodIsland
{
	public class ChangableStatView : StatView
	{
		[SerializeField]
		protected Color negativeColor = Color.white;

		[SerializeField]
		protected Color positiveColor = Color.white;

		protected Color currentColor = Color.white;

		[SerializeField]
		protected Sprite negativeBackgroundSprite;

		[SerializeField]
		protected Sprite positiveBackgroundSprite;

		protected Sprite currentBackgroundSprite;

		protected string changeStr = string.Empty;

		protected float change = 0;

		protected bool isPositive = true;

		public override void Init()
		{
			changeStr = string.Empty;
			base.Init();
		}

		public override void Refresh()
		{
			// Zero counts as positive, so a change of 0 uses the positive sprite and color.
			isPositive = change >= 0;

			if(isPositive)
			{
				currentBackgroundSprite = positiveBackgroundSprite;
				currentColor = positiveColor;
			}
			else
			{
				currentBackgroundSprite = negativeBackgroundSprite;
				currentColor = negativeColor;
			}

			if(fullImage.sprite != currentBackgroundSprite)
			{
				fullImage.sprite = currentBackgroundSprite;
			}

			changeStr = DisplayUtil.ToString(change, 0, showCurrent, showMax, showSign);
			statText.text = changeStr;

			base.Refresh();
		}
	}
}
