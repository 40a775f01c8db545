/*
 * Shows a person's skills through a list of SkillView entries configured in the inspector, each
 * tied to a skill type. Setting Person refreshes every entry with the skill's fill fraction and
 * the tool bonus for that type. HighliteSkill fades the entries that do not match, and Clear stops
 * those tweens and restores full opacity.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using PathologicalGames;

using DG.Tweening;

using System;
using OblaVan;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	[Serializable]
	public class SkillListItem
	{
		public SkillType type;
			
		public SkillView view;
	}

	public class SkillListView : BasicView
	{
		[SerializeField] protected List<SkillListItem> viewList;
		
		protected Person person;
		
		public Person Person
		{
			set
			{
				person = value;
				Refresh ();
			}
		}

		public void HighliteSkill(SkillType TYPE)
		{
			foreach (SkillListItem skillView in viewList)
			{
				// None keeps every entry at full alpha; otherwise only the matching type stays at
				// 1 and the others fade to 0.3 over 0.3 seconds.
				float value = (TYPE != SkillType.None && skillView.type != TYPE ? 0.3f : 1f);	
				skillView.view.canvasGroup.DOFade(value, 0.3f);			
			}
		}

		public override void Refresh ()
		{
			base.Refresh ();

			for (int index = 0; index < viewList.Count; index++)
			{
				SkillListItem item = viewList[index];
				SkillView skillView = item.view;
				
				Skill skill = person.FindSkill (viewList [index].type);
				// Fill fraction, for example 3 of 5 gives 0.6; a max of zero gives 0 rather than
				// dividing by zero.
				float factor = skill.Max > 0f ? skill.Current / skill.Max : 0f;
                int  toolModifier = 0;
				if(person.Equipment.Tool != null && person.Equipment.Tool.SkillModifiers != null)
				{
					for (int i = 0; i < person.Equipment.Tool.SkillModifiers.Count; i++)
					{
						SkillModifier mod = person.Equipment.Tool.SkillModifiers [i];
						if(mod.Type == item.type)
						{
							// Each modifier is floored before summing: 1.5 and 2.7 give 1 + 2 = 3.
							toolModifier += Mathf.FloorToInt(mod.Current);
						}
					}
				}
				skillView.Change (skill, factor, toolModifier);
			}
		}
		
		public override void Clear ()
		{
			//kill the tweens and reset alpha to 1 in the case that HighliteSkill() went to zero and the view is pooled
			foreach (SkillListItem skillView in viewList)
			{
				skillView.view.canvasGroup.DOKill();
				skillView.view.canvasGroup.alpha = 1.0f;
			}
			
			base.Clear ();
		}
	}
}
