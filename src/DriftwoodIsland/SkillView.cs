/*
 * Bar for one skill. The fill width comes from the relative skill value. The icon, bar sprite and
 * text color come from the skill type. The label shows the value, or, when a tool modifier is set,
 * the base value followed by the modifier's effect. Each setter, and Change for all three values
 * at once, triggers Refresh; icon and bar sprites are looked up on first use and cached in fields.
 */
using System;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class SkillView : StatView
    {
		[SerializeField] protected bool showRawInstead;
		[SerializeField] protected ComplexFontColor textColor;
		[SerializeField] protected ComplexFontColor textColorFull;
        [SerializeField] public CanvasGroup canvasGroup;		
        [SerializeField] Skill skill;
		private Int32 toolModifier;
		
		private Single relativeSkill;
		
		private Sprite exploreIcon;
		private Sprite exploreBar;
		
		private Sprite forageIcon;
		private Sprite forageBar;
		
		private Sprite buildIcon;
		private Sprite buildBar;
		
		private Sprite fightIcon;
		private Sprite fightBar;

        //Properties w/ Private fields
        public Skill Skill
        {
            set
            {
                skill = value;
                // Assigning a new skill resets the tool modifier to zero.
                toolModifier = 0;
                Refresh ();
            }
            get { return skill; }
        }

        public Int32 ToolModifier
        {
            set
            {
                toolModifier = value;
                Refresh ();
            }
            get { return toolModifier; }
        }

        public Single RelativeSkill
        {
            set
            {
                relativeSkill = value;
                Refresh ();
            }
            get { return relativeSkill; }
        }
        
        public void Change (Skill skill, Single relativeSkill, Int32 toolModifier)
        {
        	this.skill = skill;
			this.relativeSkill = relativeSkill;
			this.toolModifier = toolModifier;
			Refresh ();
        }
        
        public override void Refresh()
		{
			base.Refresh();

			// A missing skill, a zero max or a zero current value shows "0" with an empty bar.
			if (skill == null || skill.Max == 0 || skill.Current == 0)
			{
				statText.text = "0";
				fullImage.rectTransform.anchorMax = new Vector2(0f, 1f);
				return;
			}

			int width = (int)fullImageParent.rect.width;
			// The fill is snapped to whole pixels of the parent width: 0.55 of 101 pixels floors
			// to 55, giving an anchor of 55/101.
			float realWidth = Mathf.Floor(RelativeSkill * width) / width; 

			fullImage.rectTransform.anchorMax = new Vector2(realWidth, 1f);

			// A type other than these four keeps whatever sprites and styles were set before.
			switch(skill.Type)
			{
				case SkillType.EXPLORE:
					if(exploreIcon == null)
					{
						exploreIcon = Collection.GetIcon<string>("exT");
					}
					
					if(exploreBar == null)
					{
						exploreBar = Collection.GetIcon<string>("general_bar_blue");
					}

					// The style ids are written into the serialized color objects before one of
					// them is picked for the text.
					textColor.style_id = "bar_blue";
					textColorFull.style_id = "bar_blue";
					iconImage.overrideSprite = exploreIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = exploreBar;
					break;
				case SkillType.FORAGE:
					if(forageIcon == null)
					{
						forageIcon = Collection.GetIcon<string>("frT");
					}
					
					if(forageBar == null)
					{
						forageBar = Collection.GetIcon<string>("general_bar_green");
					}

					iconImage.overrideSprite = forageIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = forageBar;
					
					textColor.style_id = "bar_green";
					textColorFull.style_id = "bar_green";
					break;
				case SkillType.BUILD:
					if(buildIcon == null)
					{
						buildIcon = Collection.GetIcon<string>("buT");
					}
					
					if(buildBar == null)
					{
						buildBar = Collection.GetIcon<string>("general_bar_yellow");
					}
					
					iconImage.overrideSprite = buildIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = buildBar;
					
					textColor.style_id = "bar_orange";
					textColorFull.style_id = "bar_orange";
					break;
				case SkillType.FIGHT:
					if(fightIcon == null)
					{
						fightIcon = Collection.GetIcon<string>("fiT");
					}

					if(fightBar == null)
					{
						fightBar = Collection.GetIcon<string>("general_bar_purple");
					}
					
					iconImage.overrideSprite = fightIcon;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
					fullImage.overrideSprite = fightBar;
					textColor.style_id = "bar_red";
					textColorFull.style_id = "bar_red";
					break;
			}

			// The full-bar style is used when the current value equals the max.
			statText.color = FontManager.Data.GetShaderColor (Mathf.Approximately(skill.Max, skill.Current) ? textColorFull : textColor);

			if(toolModifier == 0)
			{
				statText.text = Mathf.FloorToInt (showRawInstead ? skill.RawCurrent : skill.Current).ToString ();
			}
			else
			{
				float mod = toolModifier;
				// raw is the value without the tool: a RawCurrent of 7 with a modifier of 3 gives
				// 4.
				float raw = skill.RawCurrent - mod;
				
				// The modifier is clamped so that raw plus modifier stays within Min and Max. With
				// max 5, raw 4 and modifier 3, it becomes 1 and is shown as "4+1".
				if (mod + raw  > skill.Max)
				{
					mod = skill.Max - raw;
				}
				
				if (mod + raw  < skill.Min)
				{
					mod = skill.Min - raw;
				}
				
				// The sign comes from the original toolModifier and the magnitude from the clamped
				// value.
				statText.text = raw.ToString () + (toolModifier < 0 ? "-" + Mathf.Abs (mod).ToString () : "+" + mod.ToString ());
			}
		}
    }
}
