/*
 * Shows one ItemModifier as an icon and a signed number, styled by the Type set beforehand.
 * Setting ItemModifier refreshes at once, Init clears it, and Refresh does nothing while it is
 * null.
 */
using DriftwoodIsland.Data;
using static DriftwoodIsland.Data.Collection;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;
namespace DriftwoodIsland
{
	public class ItemModifierStatView : StatView
	{
		protected ChangeType type;
		/// <summary>
		/// Setting Type stores the value without refreshing, so set it before ItemModifier.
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
			itemModifier = null;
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

		protected ItemModifier itemModifier;

		public ItemModifier ItemModifier
		{
			get
			{
				return itemModifier;
			}
			set
			{
				itemModifier = value;
				Refresh();
			}
		}

		public override void Refresh()
		{
			if(itemModifier == null)
			{
				return;
			}

			currentIconSprite = Collection.GetIcon<string>(itemModifier.Item.IconInfo.GroupIconId);

			if(iconImage.sprite != currentIconSprite)
			{
				iconImage.sprite = currentIconSprite;
				DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
			}

			float change = 0;
			// Only the Gain type assigns change, the background sprite and the colors. For any
			// other type change stays 0 and backgroundSprite keeps whatever it held before.
			if(type == ChangeType.Gain)
			{
				change = itemModifier.Current;
				backgroundSprite = gainSprite;
				outlineColor = gainColor;
				insideColor = defaultInsideColor;
			}

			// The background sprite is swapped only when it differs, and the label only when its
			// text changes.
			if(fullImage.sprite != backgroundSprite)
			{
				fullImage.sprite = backgroundSprite;
			}

			string newStr = DisplayUtil.ToString(change, 0, showCurrent, showMax, showSign);
			if(newStr != changeStr)
			{
				changeStr = newStr;
				statText.text = changeStr;
			}
		}
	}
}
