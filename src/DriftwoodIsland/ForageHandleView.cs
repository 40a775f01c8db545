/*
 * Drives the handle for the selected Forage. It has a fixed group of amount, time and rush stats,
 * plus a changeable group rebuilt on each model change according to whether the item is a
 * Resource, Buff, Tool or Hat. Resources show a gain stat and turn the amount and time stats on;
 * buffs, tools and hats list their modifiers and turn those two off. Update shows the rush button
 * only while a resource forage is busy working and refreshes the countdown every frame. A title
 * label slides in and out with DOTween.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using DG.Tweening;

namespace DriftwoodIsland
{
	public class ForageHandleView : HorizontalHandleView<Forage>
	{
		private TimeStatView timeStatView = null;
		private AmountStatView amountStatView = null;

		[SerializeField]
		private TextMeshProUGUI handleTitle = null;
		public override void OnPointerDown (PointerEventData eventData)
		{
			// Presses are ignored when there is no model or its amount is already full.
			if (model == null) {
				return;
			}

			if(model.Amount.IsFull())
			{
				return;
			}

			base.OnPointerDown (eventData);
		}

		public override void Init ()
		{
			base.Init ();
			// Stat views are created only on the first Init but are re-initialized on every call;
			// Refresh and OnModelChange rely on them existing.
			if (amountStatView == null) {
				amountStatView = mainStats.Add <AmountStatView> ();
				amountStatView.CanAnimate = true;
				amountStatView.ShowCurrent = true;
				amountStatView.ShowMax = true;
				amountStatView.ShowSign = false;
				amountStatView.FullSprite = Game.ForageView.FullSprite;
				amountStatView.IconSprite = Game.ForageView.IconSprite;
			}

			if (timeStatView == null) {
				timeStatView = mainStats.Add <TimeStatView> ();		
				timeStatView.FullSprite = Game.ForageView.FullSprite;
			}
			if (rushButton == null) {
				rushButton = mainStats.Add <RushStatView> ();
			}
			amountStatView.Init ();
			timeStatView.Init ();
			rushButton.Init ();

			if (handleTitle != null) {
				// The title is parked above the handle at y 15 and hidden until ShowHandleTitle
				// runs.
				handleTitle.rectTransform.anchoredPosition = new Vector2 (0, 15f);
				handleTitle.gameObject.SetActive(false);
			}
		}

		public void ShowHandleTitle ()
		{
			if (handleTitle == null) {
				return;
			}
			handleTitle.gameObject.SetActive(true);
			// Killing any running hide tween keeps its completion callback from deactivating the
			// title again; the title then drops to y -2 over 0.3 s after a 0.7 s delay.
			handleTitle.rectTransform.DOKill();
			var tween = handleTitle.rectTransform.DOAnchorPosY(-2f, 0.3f).SetDelay(0.7f).SetEase(Ease.OutBack);
		}

		public void HideHandleTitle ()
		{
			if (handleTitle == null) {
				return;
			}
			handleTitle.rectTransform.DOKill();
			// The title is deactivated only after it has slid back to y 15.
			var tween = handleTitle.rectTransform.DOAnchorPosY(15f, 0.3f).SetEase(Ease.InBack).OnComplete(()=>{
				handleTitle.gameObject.SetActive(false);

			});
		}

		public override void Refresh ()
		{
			base.Refresh ();
			amountStatView.Amount = model.Amount;
		}

		public override void OnModelChange ()
		{
			base.OnModelChange ();
			if (model == null) {
				return;
			}

			// The changeable stats are cleared so each model change rebuilds them from scratch.
			changableStats.Clear ();
			int skillCount = 0;

			bool showStatSpacer = false;
			if (model.ItemAmount != null && model.ItemAmount.Item  != null)
			{
				if (model.ItemAmount.Item is Resource)
				{
					skillCount = 1;

					handleTitle.text = string.Format ("<i><b><sprite name=frT></b></i><space=3>{0}", Localization.Get(141));
					// A resource shows a single signed gain stat for its ItemAmount.
					ItemAmountStatView amountStat = changableStats.Add <ItemAmountStatView> ();
					amountStat.Init ();
					amountStat.transform.SetAsFirstSibling ();
					amountStat.Type = ChangeType.Gain;
					amountStat.ShowCurrent = true;
					amountStat.ShowMax = false;
					amountStat.ShowSign = true;
					amountStat.CanAnimate = true;
					amountStat.ItemAmount = model.ItemAmount;
					showStatSpacer = true;	
				}

				if (model.ItemAmount.Item is Buff)
				{
					handleTitle.text = Localization.Get(188);
					Buff buff = model.ItemAmount.Item as Buff;
					skillCount = buff.Modifiers.Count;
					// The loop runs backwards and moves each stat to the front, so stats end up in
					// modifier-list order. For modifiers A and B, B is added first and A is then
					// moved before it. Modifiers that are neither skill nor energy get no stat.
					for (int i = skillCount - 1; i >= 0; i--)
					{
						if (buff.Modifiers [i] is SkillModifier)
						{
							showStatSpacer = true;	

							SkillModifierStatView skillModifierStat = changableStats.Add <SkillModifierStatView> ();
							skillModifierStat.Init ();
							skillModifierStat.transform.SetAsFirstSibling ();
							skillModifierStat.ShowCurrent = true;
							skillModifierStat.ShowMax = false;
							skillModifierStat.ShowSign = true;
							skillModifierStat.CanAnimate = true;
							skillModifierStat.SkillModifier = buff.Modifiers[i] as SkillModifier;
						}
						else if (buff.Modifiers [i] is EnergyModifier)
						{
							showStatSpacer = true;	
							EnergyModifierStatView energyModifierStat = changableStats.Add <EnergyModifierStatView> ();
							energyModifierStat.Init ();
							energyModifierStat.transform.SetAsFirstSibling ();
							energyModifierStat.ShowCurrent = true;
							energyModifierStat.ShowMax = false;
							energyModifierStat.ShowSign = true;
							energyModifierStat.CanAnimate = true;
							energyModifierStat.EnergyModifier = buff.Modifiers[i] as EnergyModifier;
						}
					}
				}
				if (model.ItemAmount.Item is Tool)
				{
					handleTitle.text = Localization.Get(187);
					Tool tool = model.ItemAmount.Item as Tool;
					// Tools and hats list every skill modifier in order, using the same reverse
					// loop.
					skillCount = tool.SkillModifiers.Count;
					for (int i = skillCount - 1; i >= 0; i--)
					{
						showStatSpacer = true;	

						SkillModifierStatView skillModifierStat = changableStats.Add <SkillModifierStatView> ();
						skillModifierStat.transform.SetAsFirstSibling ();
						skillModifierStat.ShowCurrent = true;
						skillModifierStat.ShowMax = false;
						skillModifierStat.ShowSign = true;
						skillModifierStat.CanAnimate = true;
						skillModifierStat.SkillModifier = tool.SkillModifiers[i];
					}
				}
				if (model.ItemAmount.Item is Hat)
				{
					handleTitle.text = Localization.Get(187);
					Hat hat = model.ItemAmount.Item as Hat;
					skillCount = hat.SkillModifiers.Count;
					for (int i = skillCount - 1; i >= 0; i--)
					{
						showStatSpacer = true;	

						SkillModifierStatView skillModifierStat = changableStats.Add <SkillModifierStatView> ();
						skillModifierStat.transform.SetAsFirstSibling ();
						skillModifierStat.ShowCurrent = true;
						skillModifierStat.ShowMax = false;
						skillModifierStat.ShowSign = true;
						skillModifierStat.CanAnimate = true;
						skillModifierStat.SkillModifier = hat.SkillModifiers[i];
					}
				}
			}

			// Whenever any stat was added, a gain title is moved to the front and a spacer to the
			// end.
			if (showStatSpacer) {
				var g = changableStats.Add <GainTitleStatView> ();
				g.transform.SetAsFirstSibling ();
				var spacerStat = changableStats.Add <SpacerStatView> ();
				spacerStat.transform.SetAsLastSibling ();
			}

			// Amount and time visibility changes only on an actual state change; item types other
			// than these four leave it as it is.
			if (model.ItemAmount.Item is Resource && !amountStatView.gameObject.activeSelf) {
				amountStatView.gameObject.SetActive (true);
				timeStatView.gameObject.SetActive (true);
			}
			if (model.ItemAmount.Item is Tool || model.ItemAmount.Item is Buff || model.ItemAmount.Item is Hat) {
				if (amountStatView.gameObject.activeSelf) {
					amountStatView.gameObject.SetActive (false);
					timeStatView.gameObject.SetActive (false);
				}
			}

			icon.sprite = iconShadow.sprite = Data.Collection.GetIcon(model.IconInfo.IconId);
			DisplayUtil.SetNativeSizeFromSprite (iconShadow, iconShadow.sprite);
			DisplayUtil.SetNativeSizeFromSprite (icon, icon.sprite);

			timeStatView.SetTime (model.ProjectedCountdown (), model.ProjectedDuration (), Data.Collection.GameData.World.TimeMashineEffect.IsActive ());

			// The fixed stats are moved to the end in the order amount, time, rush, so they follow
			// the changeable stats.
			amountStatView.transform.SetAsLastSibling ();
			timeStatView.transform.SetAsLastSibling ();
			if (rushButton) {
				rushButton.transform.SetAsLastSibling();
			}
			Game.ForageView.UpdateTags ();
		}

		public override void Clear ()
		{
			base.Clear ();
		}

		protected override void Update ()
		{
			if (model == null || rushButton == null) {
				return;
			}

			// The rush button is shown only for a resource forage that is busy working and is
			// hidden in every other case.
			if (model.ItemAmount.Item is Resource) {
				if (model.IsBusyWorking()) {
					if (!rushButton.shown) {
						rushButton.Show();
					}
				}	
				else if (rushButton.shown){
					rushButton.Hide();
				}
			}
			else if (rushButton.shown){
				rushButton.Hide();
			}

			timeStatView.SetTime (model.ProjectedCountdown (), model.ProjectedDuration (), Data.Collection.GameData.World.TimeMashineEffect.IsActive ());
		}
	}
}
