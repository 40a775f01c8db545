/*
 * Shows an ItemModifier's icon at native size and a label that DisplayUtil formats from the whole
 * modifier. Setting ItemModifier refreshes at once, and with a null modifier only the base refresh
 * runs.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class LaborProductionStatView : StatView
	{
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

		public override void Init()
		{
			base.Init();
		}

		public override void Refresh()
		{
			base.Refresh();

			if(itemModifier == null)
			{
				return;
			}

			iconImage.sprite = Collection.GetIcon<string>(itemModifier.Item.IconInfo.GroupIconId);
			DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);

			if(itemModifier != null)
			{
				statText.text = DisplayUtil.ToString(itemModifier);
			}
		}
	}
}
