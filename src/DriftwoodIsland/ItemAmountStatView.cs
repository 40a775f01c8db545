/*
 * Shows one ItemAmount as an icon and a signed number, styled as a gain or a cost by the Type set
 * beforehand. Setting ItemAmount refreshes at once, Init clears it, and Refresh does nothing while
 * it is null.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;
namespace DriftwoodIsland
{
	public class ItemAmountStatView : StatView
	{
		protected ChangeType type;
		/// <summary>
		/// Setting Type stores the value without refreshing, so set it before ItemAmount for the
		/// first Refresh to pick the right styling.
		/// </summary>
		public ChangeType Type
		{
			set
			{
				type = value;
			}
		}

		public override void Init()
		{
			itemAmount = null;
			base.Init();
		}

		[SerializeField]
		protected Color costMissingColor = Color.white;

		[SerializeField]
		protected Color costHaveColor = Color.white;

		[SerializeField]
		protected Color defaultInsideColor;

		[SerializeField]
		protected Color defaultOutsideColor;

		[SerializeField]
		protected Color gainColor;

		protected Color insideColor = Color.white;

		protected Color outlineColor = Color.white;

		[SerializeField]
		protected Sprite gainSprite;

		[SerializeField]
		protected Sprite costMissingSprite;

		[SerializeField]
		protected Sprite costHaveSprite;

		protected Sprite backgroundSprite;

		private Sprite currentIconSprite;

		protected string changeStr = string.Empty;

		protected  ItemAmount itemAmount;

		public ItemAmount ItemAmount
		{
			get
			{
				return itemAmount;
			}
			set
			{
				itemAmount = value;
				Refresh();
			}
		}

		public override void Refresh()
		{
			if(itemAmount == null)
			{
				return;
			}

			currentIconSprite = Collection.GetIcon<string>(itemAmount.Item.IconInfo.GroupIconId);

			// The icon is replaced and resized to the sprite's native size only when the sprite
			// changes.
			if(iconImage.sprite != currentIconSprite)
			{
				iconImage.sprite = currentIconSprite;
				DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
			}

			float change = 0;
			if(type == ChangeType.Gain)
			{
				change = itemAmount.Current;
				backgroundSprite = gainSprite;
				outlineColor = gainColor;
				insideColor = defaultInsideColor;
			}
			else
			{
				// A cost shows the negated Max, so Max 5 gives -5. It uses the have or missing
				// sprite and inside color depending on CanPay.
				change = -itemAmount.Max;
				outlineColor = defaultOutsideColor;
				if(itemAmount.CanPay())
				{
					backgroundSprite = costHaveSprite;
					insideColor = costHaveColor;
				}
				else
				{
					backgroundSprite = costMissingSprite;
					insideColor = costMissingColor;
				}
			}

			if(fullImage.sprite != backgroundSprite)
			{
				fullImage.sprite = backgroundSprite;
			}

			string newStr = DisplayUtil.ToString(change, 0, showCurrent, showMax, showSign);
			// The label is written only when the formatted string changes.
			if(newStr != changeStr)
			{
				changeStr = newStr;
				statText.text = changeStr;
			}
		}
	}
}
