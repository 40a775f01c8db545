/*
 * Stat row for a skill modifier: it picks the skill icon and passes a value to its parent class.
 * Assigning SkillModifier refreshes right away, so it has to be set before any Refresh call.
 */
using UnityEngine;
using TMPro;
using DriftwoodIsland.Data;

namespace DriftwoodIsland {
    public class SkillModifierStatView : ChangableStatView {

        public SkillModifier SkillModifier {
            get { return skillModifier; } 
            set {
                skillModifier = value;
                Refresh();
            } 
        }

        [SerializeField]
        private ComplexFontColor colorExplore;
        [SerializeField]
        private ComplexFontColor colorForage;
        [SerializeField]
        private ComplexFontColor colorBuild;
        [SerializeField]
        private ComplexFontColor colorFight;

        protected SkillModifier skillModifier;

        private Sprite currentIconSprite;
        /// <summary> Refresh view information </summary>
		public override void Refresh() {
            Sprite spriteIcon = null;
            // Each skill type maps to its own icon key. Any other type leaves the icon null.
            switch(skillModifier.Type) {
                case SkillType.EXPLORE: spriteIcon = Collection.GetIcon<string>("exT"); break;
                case SkillType.FORAGE: spriteIcon = Collection.GetIcon<string>("frT"); break;
                case SkillType.BUILD: spriteIcon = Collection.GetIcon<string>("buT"); break;
                case SkillType.FIGHT: spriteIcon = Collection.GetIcon<string>("fiT"); break;
            }

            // The icon is replaced and resized only when the sprite changes, which avoids layout
            // rebuilds on repeated refreshes.
            if(spriteIcon != currentIconSprite) {
                currentIconSprite = spriteIcon;
                iconImage.sprite = currentIconSprite;
                DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
            }
            
            // True when Current is non-zero. Current takes priority, Max is used only as a
            // fallback, and when both are zero the change from the previous refresh is kept.
            bool currentZero = skillModifier.Current != 0;
            if(currentZero)
                change = skillModifier.Current;
            else if(skillModifier.Max != 0)
                change = skillModifier.Max;
            base.Refresh();
        }
    }
}
