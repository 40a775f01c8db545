/*
 * Displays a Build location as one entry in the build dial, with its name, description, amount and
 * time stats, a rush button, cost rows and a buy-now button. Init creates the stat views and
 * subscribes to language updates, and Clear drops them and unsubscribes. OnModelChange must run
 * before Refresh, because it sets isConsumable and Refresh and OnBuyNow both branch on it.
 * Consumables are bought through BuyPotion; other builds go through BuyBuilding, which asks for
 * confirmation above a threshold and opens MissingView when the player can't pay. Pressing selects
 * and focuses the model, and a quick tap closes the build view. The HeapIndex and CompareTo
 * members let views be ordered by tier order.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using OblaVan;

namespace DriftwoodIsland
{
	// --- VIEW ---
	public class BuildView : DialLocationView<DriftwoodIsland.Data.Build>, IPointerDownHandler, IPointerClickHandler, IHeapItem<BuildView>, IComparable<BuildView>
	{
		/// <summary>
		/// UpdateState tints this image with iconShadowBuilt each time the icon sprite changes.
		/// </summary>
		[SerializeField] protected Image iconShadow;
		[SerializeField] protected Color iconShadowBuilt;
		[SerializeField] protected PeopleStatView peopleStatView;
		[SerializeField] protected Image selectorImage;
		[SerializeField] protected TextMeshProUGUI tierText;
		[SerializeField] protected TextMeshProUGUI descriptionText;
		[SerializeField] protected LayoutElement layoutElement;
		[SerializeField] protected LocationPartsView partsView;
		[SerializeField] protected RectTransform medal;
		[SerializeField] protected RectTransform statsRectTransform;
		[SerializeField] protected RectTransform tagContainer;
		
		[Header("Buy")]
		[SerializeField] protected LayoutElement textLayout;
		[SerializeField] protected Button buyNow;
		[SerializeField] protected TextMeshProUGUI buyNowText;
		[SerializeField] protected TextMeshProUGUI buyNowPrice;
		[SerializeField] protected Sprite buyGemSprite;
		[SerializeField] protected Sprite buyResourceSprite;
		[SerializeField] ComplexFontColor textGemColor;
		[SerializeField] ComplexFontColor textResourcesColor;
		[SerializeField] ComplexFontColor gemColor;
		[SerializeField] ComplexFontColor resourcesColor;

		[SerializeField] 
		[Header("Info")]
		protected Image toggleImage;
		[SerializeField] protected Sprite toggleOnSprite;
		[SerializeField] protected Sprite toggleOffSprite;
		[SerializeField] protected Toggle toggle;

		/// <summary>
		/// Refresh sets this to true when the build can't be bought, which makes EvalToggle show
		/// the description whatever the toggle says.
		/// </summary>
		private bool _forceOff;
		
		/// <summary>
		/// Set in OnModelChange when model.Generated is non-empty.
		/// </summary>
		private bool isConsumable;

		protected DateTime downTime;
		protected DateTime upTime;
		/// <summary>
		/// These four views are created in Init through mainStats.Add and set back to null by
		/// Clear.
		/// </summary>
		protected AmountStatView amountStatView;
		protected TimeStatView timeStatView;
		protected RushStatView rushButton;
		private CostTitleStatView title;
		public RectTransform TagContainer { get { return tagContainer; } }
		
		/// <summary>
		/// Stored for the heap that holds this view; this class only keeps the value.
		/// </summary>
		private int heapIndex;
		public int HeapIndex { get { return heapIndex; } set { heapIndex = value; } }

		const string STRING_GEMS = "{0}<b><i><sprite name=icons_diamond></i></b>";
		/// <summary>
		/// {0} is the rounded-up absolute cost and {1} is the cost item's icon id, used as a
		/// TextMeshPro sprite name; a cost of -12.3 becomes "13" followed by that sprite.
		/// </summary>
		const string STRING_RESOURCE = "{0}<b><i><sprite name={1}></i></b>";

		private string costText;

		/// <summary>
		/// Filled in OnBuyNow and read again by BuyBuilding, including when MissingView calls
		/// BuyBuilding back later.
		/// </summary>
		private MissingInfo info;
		
		private Queue<ItemModifier> purchaseQueue;
		
		#region Virtual
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Together with upTime in OnPointerClick, this measures how long the press lasted.
			downTime = Hourglass.ProjectedNow;
			
			Game.BuildView.Select(model);
			Game.BuildView.Focus(model);
		}
		
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			upTime = Hourglass.ProjectedNow;
			
			// A release 0.2 s after the press closes the build view, while a 0.5 s hold leaves it
			// open with the model selected and focused.
			float deltaTime = (float)upTime.Subtract(downTime).TotalSeconds;
			
			if(deltaTime < 0.3f)
			{
				Game.BuildView.Close();
			}
		}
		#endregion

		public override void Init()
		{
			// Clear first nulls the stat views and removes the language listener, so every Init
			// builds fresh stat views and the AddListener at the end never adds a second listener.
			Clear();

			base.Init();

			if (amountStatView == null)
			{
				amountStatView = mainStats.Add<AmountStatView>();
				amountStatView.ShowCurrent = true;
				amountStatView.ShowMax = true;
				amountStatView.ShowSign = false;
				amountStatView.useDoneWhenFull = true;
				amountStatView.CanAnimate = true;
			}

			if (timeStatView == null)
			{
				timeStatView = mainStats.Add<TimeStatView>();
                timeStatView.CanAnimate = true;
				timeStatView.Init();
			}

			if (rushButton == null)
			{
				rushButton = mainStats.Add<RushStatView>();
				rushButton.Init();
			}

			if (title == null)
			{
				title = mainStats.Add<CostTitleStatView>();
			}

			if (peopleStatView != null)
			{
				peopleStatView.Init();
			}
			Localization.OnUpdate.AddListener(OnLanguageChange);
		}

		/// <summary>
		/// val is true only when the toggle is off and nothing forces it: for example isOn=false
		/// and force=false hides the description, sets flexibleHeight to -1, shows the buy button
		/// and uses the on sprite. isOn=true or force=true does the reverse.
		/// </summary>
		private void EvalToggle(bool isOn, bool force)
		{
			bool val = !isOn && !force;
			if (!val != descriptionText.gameObject.activeSelf) {
				descriptionText.gameObject.SetActive(!val);
				textLayout.flexibleHeight = val ? -1 : 1;
			}
			
			if(buyNow.gameObject.activeSelf != val)
			{
				buyNow.gameObject.SetActive(val);
			}
			
			toggleImage.overrideSprite = val ? toggleOnSprite : toggleOffSprite;
		}
		
		public void OnToggleView(bool isOn)
		{
			if(model == null)
				return;
			
			// The toggle state is stored on the model, and OnModelChange restores it from
			// model.Question.
			model.Question = isOn;

			EvalToggle(isOn, _forceOff);
		}
		
		public void OnBuyNow()
		{
			if(isConsumable)
			{
				BuyPotion();
			}
			else
			{
				// The full instant-buy info and its payment queue are cached in fields, so
				// BuyBuilding and its retries all check against the same cost.
				info = ShopManager.instance.GetInstantBuyFull(model);
				purchaseQueue = ShopManager.instance.PurchaseQueue(info.cost);
				BuyBuilding();
			}
		}

		private void BuyPotion()
		{
			// A consumable is paid with its first cost entry only.
			var costItem = model.Cost[0].GetCostModifier();
			if (ShopManager.instance.CanPay(costItem))
			{
				CommitInstaBuyPotion(true);
			}
			else
			{
				MissingInfo info = MissingManager.instance.Buy(costItem);
				// MissingView can call BuyPotion again through this callback. Localized toast 166
				// is shown when even MissingManager reports the item can't be bought.
				info.callback = BuyPotion;
				MissingView.instance.Show(info);
				if (!info.canBuy)
				{
					ToastView.instance.AddToast(Localization.Get(166), 2.5f);
				}
			}
		}
		
		private void BuyBuilding()
		{
			if (ShopManager.instance.CanPay(purchaseQueue))
			{
				// The summed cost is floored and compared with the negated threshold: with a sum
				// of -80 and a threshold of 50, -80 < -50, so the confirmation opens and shows 80;
				// with a sum of -30 the purchase commits at once.
				int num = Mathf.FloorToInt(DriftwoodIsland.Logic.BaseExtension.Add(info.sum).current);
				if(num < -GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD))
				{
					ConfirmationView.instance.Show(CommitInstaBuyBuilding, () =>
					{
						return Mathf.Abs(Mathf.FloorToInt(DriftwoodIsland.Logic.BaseExtension.Add(info.sum).current));
					});
				}
				else
				{
					CommitInstaBuyBuilding(true);
				}
			}
			else
			{
				// This local info is separate from the field, and its sum comes from the cached
				// field info.
				MissingInfo info = MissingManager.instance.Buy(this.info.sum);
				info.callback = BuyBuilding;
				MissingView.instance.Show(info);
			}
		}
		
		/// <summary>
		/// COMMIT is false when the player declines; otherwise the model is paid if it isn't
		/// already, and then bought instantly.
		/// </summary>
		private void CommitInstaBuyPotion(bool COMMIT)
		{
			if (!COMMIT)
			{
				return;
			}

			if (!model.IsPayed())
			{
				this.model.Pay();
			}
			ShopManager.instance.BuyInstantly(model);
		}
		
		private void CommitInstaBuyBuilding(bool COMMIT)
		{
			if (!COMMIT)
			{
				return;
			}
			
			// The missing amount is worked out again at commit time rather than taken from the
			// cached info, then paid with TryToPay before the model itself is paid and bought.
			MissingInfo cInfo = ShopManager.instance.GetInstantBuyMissing(model);
			Queue<ItemModifier> cQueue = ShopManager.instance.PurchaseQueue(cInfo.cost);
			ShopManager.instance.TryToPay(cQueue, "insta buy", "insta buy");

			if (!model.IsPayed())
			{
				this.model.Pay();
			}
			ShopManager.instance.BuyInstantly(model);
		}


		public override void OnModelChange()
		{
			base.OnModelChange();
			if (model == null)
				return;

			if(model.DescriptionInfo == null)
				return;
			
			Log.log(this, "current question toggle: {0}", model.Question);

			// A non-empty Generated value marks the build as consumable.
			isConsumable = !string.IsNullOrEmpty(model.Generated);

			if (isConsumable)
			{
				// For the three potion types, the title and description are rebuilt from
				// localization, and the description gets the rounded current heal effect and the
				// "{enT}" token added.
				if (model.Generated == BuffHelper.HealType.Potion.ToString()
					    || model.Generated == BuffHelper.HealType.PotionThree.ToString()
					    || model.Generated == BuffHelper.HealType.PotionFive.ToString())
				{
					if(model.DescriptionInfo.TitleId > 0)
						model.DescriptionInfo.Title = $"{ Localization.Get(model.DescriptionInfo.TitleId)}";
					
					if(model.DescriptionInfo.TitleId > 0)
						model.DescriptionInfo.Description = $"{ Localization.Get(model.DescriptionInfo.DescriptionId)} { Mathf.RoundToInt(BuffHelper.GetHealEffect(BuffHelper.HealType.Potion).Current)}{"{enT}"}";
				}
			}
			
			if (model.DescriptionInfo.Title != null)
			{
				nameTxt.text = model.DescriptionInfo.Title.ToUpper();
			}

			if (model.DescriptionInfo.Description != null)
			{
				descriptionText.text = DisplayUtil.ReplaceWithIcons(model.DescriptionInfo.Description);
			}
			// OnToggleView is called directly, so the description and buy button visibility match
			// the stored question state.
			toggle.isOn = model.Question;
			OnToggleView(model.Question);
		}

		public override void Refresh()
		{
			base.Refresh();

			
			
			if (model == null)
				return;
			
			// Inactive views skip the rest of the refresh.
			if (!gameObject.activeSelf)
				return;

			bool canBuy = true;

			if (isConsumable)
			{
				canBuy = true;
				ItemModifier costModifier = model.Cost[0].GetCostModifier();
				costText = string.Format(STRING_RESOURCE, Mathf.CeilToInt(Mathf.Abs(costModifier.Current)), costModifier.Item.IconInfo.IconId);
			}
			else
			{
				MissingInfo info = ShopManager.instance.GetInstantBuyFull(model);
				// Medal and trophy builds can never be bought here, even when the shop reports
				// they are affordable.
				canBuy = info.canBuy && model.Tier.Category != BuildCategory.MEDAL && model.Tier.Category != BuildCategory.TROPHY;
				costText = string.Format(STRING_RESOURCE, Mathf.CeilToInt(Mathf.Abs(info.sum.Current)), info.sum.Item.IconInfo.IconId);	
			}

			// The people count shows only for an occupied build whose assignment has a people
			// list; otherwise the view is hidden.
			if (model.IsOccupied() && model.Assignment.People != null)
			{
				if(!peopleStatView.gameObject.activeSelf)
					peopleStatView.gameObject.SetActive(true);
				
				peopleStatView.SetText(model.Assignment.People.Count, PeopleStatType.Person);
			}
			else if(peopleStatView.gameObject.activeSelf)
			{
				peopleStatView.gameObject.SetActive(false);
			}

			amountStatView.Amount = model.Amount;
			amountStatView.useDoneWhenFull = true;

			amountStatView.FullSprite = Game.BuildView.FullSprite;
			amountStatView.IconSprite = Game.BuildView.IconSprite;

			timeStatView.FullSprite = Game.BuildView.FullSprite;
			timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), Collection.GameData.World.TimeMashineEffect.IsActive());

			// The rush delegates are set on every refresh, before rushButton.Refresh uses them.
			rushButton.Rush = OnRush;
			rushButton.Calculate = OnCalculateRush;
			rushButton.Refresh();

			// The rush button is visible only while the build is busy working.
			if(model.IsBusyWorking())
			{
				if(!rushButton.gameObject.activeSelf)
					rushButton.Show();
			}
			else if(rushButton.gameObject.activeSelf)
			{
				rushButton.Hide();
			}
			
			buyNowText.text = Localization.Get(652).ToUpper();
			
			// Consumables use the resource-styled button, affordable builds use the gem style, and
			// anything else hides the button and forces the description open through _forceOff.
			if(isConsumable)
			{
				buyNow.image.overrideSprite = buyResourceSprite;
				
				buyNowPrice.text = costText;
				buyNowPrice.color = FontManager.Data.GetShaderColor(resourcesColor);
				buyNowText.color = FontManager.Data.GetShaderColor(textResourcesColor);

				
				buyNow.gameObject.SetActive(true);
				_forceOff = false;
				EvalToggle(model.Question, _forceOff);
			}
			else if(canBuy)
			{
				buyNow.image.overrideSprite = buyGemSprite;
             
				buyNowPrice.text = costText;
				buyNowPrice.color = FontManager.Data.GetShaderColor(gemColor);
				buyNowText.color = FontManager.Data.GetShaderColor(textGemColor);

				buyNow.gameObject.SetActive(true);
				_forceOff = false;
				EvalToggle(model.Question, _forceOff);
			}
			else
			{
				buyNow.gameObject.SetActive(false);
				_forceOff = true;
				EvalToggle(model.Question, _forceOff);
			}
		

			// These run after the buy button state is set, and each of them reads model.
			UpdateSelection();

			UpdateState();

			UpdateResources();

			UpdateParts();
		}

		private void OnRush(ItemModifier itemModifier)
		{
			if (itemModifier == null)
				return;

			if (itemModifier.Item == null)
				return;

			if (model == null)
				return;

			// itemModifier.Add() is applied to the item's amount before the work is rushed.
			itemModifier.Item.Amount.Change(itemModifier.Add());

			Work.Rush(model);

			// The floored cost is logged: a current of -12.7 gives a price of -13, and GemsSpent
			// records 13.
			int price = Mathf.FloorToInt(itemModifier.Add().current);
			AnalyticsManager.GemsSpent("rush", model.Id, Mathf.Abs(price));
			AnalyticsManager.EconomyTransaction("Rush Button", $"{price} resource_gem, + rush work on location", price, "Rush Button");
			
			// Views grouped with this model are refreshed, along with the build and resources
			// views, so the spent amount and rushed state show everywhere.
			var replaceOccurances = Game.GetGroupsToBeRefreshed(new List<Base>() {model});

			foreach (BasicView basicView in replaceOccurances)
			{
				basicView.Refresh();
			}
			
			Game.BuildView.Refresh();
			Game.ResourcesView.Refresh();
			
			if (rushButton != null)
				rushButton.Refresh();
		}


		/// <summary>
		/// Full and Promotional overrides, no override, and any other rush type all use the full
		/// rush cost; only Half uses CalculateHalfCost.
		/// </summary>
		private ItemModifier OnCalculateRush()
		{

			if (Collection.CookBook.VersionOverride != null)
			{
				switch (Collection.CookBook.VersionOverride.RushType)
				{
				case RushType.Full:
					return ShopManager.instance.CalculateRushCost(model);
				case RushType.Promotional:
					return ShopManager.instance.CalculateRushCost(model);
				case RushType.Half:
					return ShopManager.instance.CalculateHalfCost(model);
				}
			}
			return ShopManager.instance.CalculateRushCost(model);
		}
		

		


		private void UpdateState()
		{
			// A full amount hides the stats and shows the medal; any other amount shows the stats
			// and hides the medal.
			if (model.Amount.IsFull())
			{
				if(statsRectTransform.gameObject.activeSelf)
					statsRectTransform.gameObject.SetActive(false);
				
				if(!medal.gameObject.activeSelf)
					medal.gameObject.SetActive(true);
			}
			else
			{
				if(!statsRectTransform.gameObject.activeSelf)
					statsRectTransform.gameObject.SetActive(true);
						
				if (medal.gameObject.activeSelf)
					medal.gameObject.SetActive(false);
			}
			
			Sprite icon = Collection.GetIcon<Build>(model);
			
			// Both images are resized and the shadow is tinted only when the sprite differs, so
			// unchanged icons cost nothing.
			if (icon != this.icon.sprite)
			{
				this.icon.sprite = iconShadow.sprite = icon;
				this.icon.SetNativeSizeFromSprite(this.icon.sprite);
				iconShadow.color = iconShadowBuilt;
				iconShadow.SetNativeSizeFromSprite(iconShadow.sprite);
			}
		}

		private void UpdateResources()
		{
			// A paid build shows no cost rows. With 4 unpaid cost entries and 2 existing rows,
			// rows 0 and 1 are reused and 2 and 3 are added; with 0 entries all rows are removed.
			int num = model.Cost != null && !model.IsPayed() ? model.Cost.Count : 0;
			while (changableStats.Count > num)
			{
				changableStats.Remove(0);
			}
			if (title != null)
			{
				// The title row shows only for one or two cost entries.
				title.gameObject.SetActive(num > 0 && num < 3);
			}
			if (num == 0) {
				return;
			}
			int num2 = changableStats.Count;
			ItemAmountStatView itemAmountStatView = null;
			if (!model.IsPayed()) {
				for (int i = 0; i < num; i++) {
					if (i >= num2) {
						itemAmountStatView = changableStats.Add<ItemAmountStatView>();
					}
					else if (i < num2) {
						itemAmountStatView = changableStats.Get<ItemAmountStatView>(i);
					}
					itemAmountStatView.Type = ChangeType.Cost;
					itemAmountStatView.ItemAmount = model.Cost[i];
				}
			}
			for (int j = 0; j < model.Cost.Count; j++)
			{
				
				// Cost items are unlocked as soon as this build itself is unlocked.
				if (!this.model.IsLocked() && model.Cost[j].Item.IsLocked())
				{
					model.Cost[j].Item.Unlock();
				}
			}
		}

		private void UpdateParts()
		{
			// Parts is assigned even when null, and parts with a null item are skipped when
			// unlocking.
			partsView.Parts = model.Parts;
			if (model.Parts == null) {
				return;
			}
			for (int i = 0; i < model.Parts.Count; i++)
			{
				if (model.Parts[i].Item == null) {
					continue;
				}
				if (model != null && !this.model.IsLocked() && model.Parts[i].Item.IsLocked())
				{
					model.Parts[i].Item.Unlock();
				}
			}
		}

		/// <summary>
		/// The selector image follows the selected flag and is toggled only when its state differs.
		/// </summary>
		private void UpdateSelection()
		{
			if (selectorImage == null)
				return;

			if (!selected && selectorImage.gameObject.activeSelf)
			{
				if(selectorImage.gameObject.activeSelf)
					selectorImage.gameObject.SetActive(false);
			}
			else
			if (selected && !selectorImage.gameObject.activeSelf)
			{
				if(!selectorImage.gameObject.activeSelf)
					selectorImage.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// On enable only the selection marker is updated.
		/// </summary>
		protected override void OnEnable()
		{
			UpdateSelection();
		}

		public override void Clear()
		{
			title = null;
			amountStatView = null;
			timeStatView = null;
			rushButton = null;
			
			// Clear also resets the selection before base.Clear runs.
			selected = false;
			
			base.Clear();
			Localization.OnUpdate.RemoveListener(OnLanguageChange);
		}

		private void OnLanguageChange()
		{
			// OnModelChange is run again so the name and localized potion text are rebuilt in the
			// new language.
			OnModelChange();
		}

		public int CompareTo(BuildView other)
		{
			// A lower tier order sorts first; an equal order returns 1.
			return model.Tier.Order < other.model.Tier.Order ? -1 : 1;
		}
	}
}
