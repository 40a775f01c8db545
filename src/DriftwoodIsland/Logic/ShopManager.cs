/*
 * Singleton shop service that turns shop items into cost/gain entries, decides whether the player
 * can pay for or buy them, and carries out payments. Load builds the lookup dictionaries from
 * Collection's shop items and subscribes to billing callbacks, so it must run before any lookup or
 * payment method is used. Payment runs TryToPay, then UpdateCostGain, then Pay, which either
 * starts a store purchase by SKU or calls PayInternal to deduct costs and apply gains. OnPurchase
 * completes SKU purchases and schedules a save. The rest converts shortfalls, rush time and
 * refills into gem amounts using GlobalSettings values.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.Purchasing;

namespace DriftwoodIsland.Logic
{
	public class ShopManager : MonoBehaviour {
		/// <summary>
		/// Maps the build's tier fraction t (0 to 1) to a factor between the minimum and maximum
		/// instant-buy cost in GetCostOfTimeAndHp.
		/// </summary>
		[SerializeField] private AnimationCurve buildCostCurve = null;

		/// <summary>
		/// Assigned in Awake, so if several instances wake, the one that woke last is the one
		/// referenced.
		/// </summary>
		public static ShopManager instance;
		/// <summary>
		/// Null until Load runs. Load fills it with one entry per shop item, and every Find and Get
		/// method scans or reads it.
		/// </summary>
		private Dictionary<ShopItem, ShopCostGain> shopItemToCostGain;
		private List<ShopItem> shopItems;
		private Dictionary<string, ShopItem> shopItemIDs;




		/// <summary>
		/// Resource ids that can be priced in gems, each paired with its weight setting.
		/// CalculateCost returns any other item's modifier unchanged.
		/// </summary>
		private static Dictionary<string, GlobalSettings.Category> resourceFactors =
			new Dictionary<string, GlobalSettings.Category>(){
				{"resource_food", GlobalSettings.Category.RESOURCE_FACTOR_FOOD },
				{"resource_wood", GlobalSettings.Category.RESOURCE_FACTOR_WOOD },
				{"resource_rope", GlobalSettings.Category.RESOURCE_FACTOR_ROPE },
				{"resource_stone", GlobalSettings.Category.RESOURCE_FACTOR_STONE },
				{"resource_metal", GlobalSettings.Category.RESOURCE_FACTOR_METAL },
				{"resource_coal", GlobalSettings.Category.RESOURCE_FACTOR_COAL }
			};

		/// <summary>
		/// Paired by index with gemRanges: entry i of each list gives the resource amount and the
		/// gem price at one bracket boundary. CalculateCost interpolates between neighbouring
		/// boundaries, so both lists must keep the same length.
		/// </summary>
		private static List<GlobalSettings.Category> resourceRanges =
			new List<GlobalSettings.Category> {
				GlobalSettings.Category.RESOURCE_RANGE_1,
				GlobalSettings.Category.RESOURCE_RANGE_2,
				GlobalSettings.Category.RESOURCE_RANGE_3,
				GlobalSettings.Category.RESOURCE_RANGE_4,
				GlobalSettings.Category.RESOURCE_RANGE_5,
				GlobalSettings.Category.RESOURCE_RANGE_6,
				GlobalSettings.Category.RESOURCE_RANGE_7
			};

		private static List<GlobalSettings.Category> gemRanges =
			new List<GlobalSettings.Category>{
				GlobalSettings.Category.GEM_RANGE_1,
				GlobalSettings.Category.GEM_RANGE_2,
				GlobalSettings.Category.GEM_RANGE_3,
				GlobalSettings.Category.GEM_RANGE_4,
				GlobalSettings.Category.GEM_RANGE_5,
				GlobalSettings.Category.GEM_RANGE_6,
				GlobalSettings.Category.GEM_RANGE_7
			};

		/// <summary>
		/// Relative weights for drawing 1, 2 or 3 gems in GenerateGems(). They need not sum to 1
		/// because the draw is scaled to their total.
		/// </summary>
		private static List<float> gemGenerationChance = new List<float> {
			0.6f, 0.3f, 0.1f
		};

		#region Unity
		void Awake()
		{
			// Only registers the singleton. The shop data is built later by Load.
			instance = this;
			Init();
		}

		private void Init()
		{
		}

		/// <summary>
		/// Each shop item gets a cost/gain entry keyed both by the item and by its Id.
		/// Dictionary.Add throws on a duplicate Id, so ids must be unique.
		/// </summary>
		public void Load()
		{
			shopItems = Collection.GetShopItems();
			shopItemToCostGain = new Dictionary<ShopItem, ShopCostGain>();
			shopItemIDs = new Dictionary<string, ShopItem>();
			foreach (var item in shopItems)
			{
				var costGain = new ShopCostGain(item, item);
				shopItemIDs.Add(item.Id, item);
				shopItemToCostGain.Add(item, costGain);
			}
			// Removing the handler before adding it keeps a repeated Load from registering
			// OnPurchase twice, which would grant purchase gains twice.
			BillingManager.instance.OnPurchase.RemoveListener(OnPurchase);
			BillingManager.instance.OnPurchase.AddListener(OnPurchase);
			
			// Runs after the listener is attached, so any purchase the billing manager reports
			// here reaches OnPurchase.
			BillingManager.instance.TryToRedeem();
		}
		#endregion

		#region Get costGain

		public List<ShopItem> ShopItems { get { return shopItems; } }

		/// <summary>
		/// Returns null for a null or empty id and for an id that Load did not register.
		/// </summary>
		public ShopItem Get(string id)
		{
			if (string.IsNullOrEmpty(id) == true)
			{
				return null;
			}
			ShopItem shopItem = null;
			if (shopItemIDs.TryGetValue(id, out shopItem) == false)
			{
			}
			return shopItem;
		}

		/// <summary>
		/// Refreshes the entry's canPay/canBuy flags before returning it. Returns null for an item
		/// that is not in the shop.
		/// </summary>
		public ShopCostGain Get(ShopItem model)
		{
			ShopCostGain costGain = null;
			if(shopItemToCostGain.TryGetValue(model, out costGain))
				UpdateCostGain(costGain);
			return costGain;
		}
		#endregion

		/// <summary>
		/// Scans the entries that grant the modifier's item. It keeps the one with the smallest
		/// value of |gainValue| minus |modifier.Current|, which can be negative. gainValue is
		/// parsed with float.Parse, so a non-numeric value throws.
		/// </summary>
		CostGain FindClosestByGainId(ItemModifier modifier)
		{
			var gemIaPs = FindByGainId(modifier.Item);
			CostGain closest = null;
			float diff = float.MaxValue;
			for(int i = 0; i < gemIaPs.Count; i++)
			{
				var costgain = gemIaPs[i];
				var newDiff = Mathf.Abs(float.Parse(costgain.gainValue)) - Mathf.Abs(modifier.Current);
				if (newDiff < diff)
				{
					diff = newDiff;
					closest = costgain;
				}
			}
			return closest;
		}

		/// <summary>
		/// Same selection as FindClosestByGainId, but it compares against costValue among the
		/// entries whose cost is the modifier's item.
		/// </summary>
		CostGain FindClosestByCostId(ItemModifier modifier)
		{
			var gemIaPs = FindByCostId(modifier.Item);
			CostGain closest = null;
			float diff = float.MaxValue;

			for (int i = 0; i < gemIaPs.Count; i++)
			{
				var costgain = gemIaPs[i];
				var newDiff = Mathf.Abs(float.Parse(costgain.costValue)) - Mathf.Abs(modifier.Current);
				if (newDiff < diff)
				{
					diff = newDiff;
					closest = costgain;
				}
			}
			return closest;
		}

		/// <summary>
		/// Linear scan over all entries that compares gainId with the object's Id. It returns an
		/// empty list when nothing matches.
		/// </summary>
		List<ShopCostGain> FindByGainId(Base obj)
		{
			var costGains = new List<ShopCostGain>();
			foreach (var item in shopItemToCostGain)
			{
				if (item.Value.gainId == obj.Id)
				{
					costGains.Add(item.Value);
				}
			}
			return costGains;
		}

		List<ShopCostGain> FindByCostId(Base obj)
		{
			var costGains = new List<ShopCostGain>();
			foreach (var item in shopItemToCostGain)
			{
				if (item.Value.costId == obj.Id)
				{
					costGains.Add(item.Value);
				}
			}
			return costGains;
		}

		/// <summary>
		/// Returns the first entry found that grants the object, in the dictionary's enumeration
		/// order, or null. CanBuy and Requires treat a non-null result as meaning the item can be
		/// bought.
		/// </summary>
		public ShopCostGain GetCostGainForObject(Base obj)
		{
			var costGains = FindByGainId(obj);
			return costGains.Count > 0 ?  costGains[0] : null;
		}

		/// <summary>
		/// Returns the ShopItemCostGain for the smallest gem IAP that gives more than the target gem amount.
		/// If no gem IAP gives more than the target then null is returned.
		/// </summary>
		/// <returns>The closest gem IAP.</returns>
		/// <param name="gems">Gem amount.</param>
		public ShopCostGain GetClosestGemIAP(float gems)
		{
			Resource resource = Collection.GetObject<Resource>("resource_gem");
			var gemIaPs = FindByGainId(resource);
			float diff = float.MaxValue;
			float currDiff = 0;
			ShopCostGain IAPItem = null;
			for (int i = 0; i < gemIaPs.Count; i++)
			{
				ShopCostGain costgain = gemIaPs[i];
				//check for gem iaps on hold
				if (costgain != null
				    && costgain.ShopItem != null 
				    && Loader.Instance != null
				    && GlobalSettings.shopItemsHide != null
				    && GlobalSettings.shopItemsHide.Contains(costgain.ShopItem.Id))
				{
					continue;
				}

				//check for difference

				currDiff = costgain.GainItemModifier.Current - gems;
				// Only packs that give strictly more than the target qualify. For example, with a
				// target of 120 gems and packs of 100, 150 and 500, the diffs are -20, 30 and 380,
				// so the 150 pack is returned. A pack of exactly 120 would not qualify.
				if (currDiff > 0 && currDiff < diff)
				{
					diff = currDiff;
					IAPItem = costgain;
				}
			}
			return IAPItem;
		}

		#region UsingCostGain
		/// <summary>
		/// Recomputes the canPay and canBuy flags on the entry at most once per rendered frame. The
		/// CanPay, CanBuy and TryToPay overloads that take a CostGain all call it first.
		/// </summary>
		void UpdateCostGain(CostGain costGain)
		{
			if (costGain == null)
				return;
			// Caches by frame number: a second call in the same frame returns early, even if
			// resources changed in between.
			if (costGain.lastUpdate == Time.frameCount)
				return;
			costGain.canPay = true;
            costGain.canBuy = false;
			foreach (var pair in costGain.modifierDictionary)
			{
				ItemModifier modifier = pair.Value as ItemModifier;
				if (modifier != null)
				{
					// canPay stays true only while every item modifier so far is affordable.
					// hadShortfall records whether an earlier modifier already failed.
					bool hadShortfall = !costGain.canPay;
					costGain.canPay &= CanPay(modifier);
                    if (!costGain.canPay)
                    {
                        // At the first shortfall, canBuy becomes CanBuy for that modifier. After
                        // that, every later item modifier must also pass CanBuy, whether or not it
                        // is affordable itself. For example, with wood short and gems affordable,
                        // canBuy is true only if both wood and gems are buyable.
                        costGain.canBuy = (!hadShortfall || costGain.canBuy) && instance.CanBuy(modifier);
                    }

                    // Any Key item among the costs makes the entry unbuyable, whatever the other
                    // modifiers say.
                    costGain.canBuy &= !(modifier.Item is Key);
				}
				else
				{
					EnergyModifier energyModifier = pair.Value as EnergyModifier;
					if (energyModifier != null)
					{
					}
					else
					{
						SkillModifier skillModifier = pair.Value as SkillModifier;
						if (skillModifier != null)
						{
						}
					}
				}
			}
			if (string.IsNullOrEmpty(costGain.sku) == false)
			{
                //costGain is IAP / gem purchase so it can pay is true to then show the pop-up that allows an IAP
				costGain.canPay = true;
			}
			costGain.lastUpdate = Time.frameCount;
		}

		/// <summary>
		/// Turns the entry into a free one: it clears the cost node, value, id and all modifiers,
		/// then refreshes the flags.
		/// </summary>
		public void RemoveCost(CostGain costGain)
		{
			costGain.costNode = null;
			costGain.costValue = null;
			costGain.costId = null;
			costGain.modifierDictionary.Clear();
			UpdateCostGain(costGain);
		}

		/// <summary>
		/// A store entry (with a SKU) only starts the purchase here. Its costs and gains are
		/// applied later, when the billing callback reaches OnPurchase.
		/// </summary>
		void Pay(CostGain costGain)
		{
			if (costGain.HasSKU == true)
			{
				BillingManager.instance.Purchase(costGain.sku);
			}
			else
			{
				PayInternal(costGain);
			}
		}
			
		/// <summary>
		/// A failed purchase returns at once. A successful one goes to the value pack with that SKU
		/// if there is one; otherwise PayInternal runs for every shop entry with a matching SKU.
		/// </summary>
		public void OnPurchase(bool SUCCESS, BillingProduct PRODUCT)
		{
			if (SUCCESS == false)
			{
				return;
			}
			if (PRODUCT != null)
			{
				//should only ever be one hit due to sku
				ValuePackData valuePack = ValuePackManager.instance.GetValuePackBySku (PRODUCT.sku);
				if (valuePack != null) {
					ValuePackManager.instance.OnPurchase (SUCCESS, valuePack);
				} else
				{
					foreach (var item in shopItemToCostGain)
					{
						if (item.Value.HasSKU == true && PRODUCT.sku == item.Value.sku)
						{
							PayInternal (item.Value);
						}
					}
				}
				// The save happens 5 seconds after any successful purchase with a product, whether
				// it matched a value pack, a shop entry or nothing.
				StartCoroutine(OnPurchaseDelay(5));
			}
			else
			{
				Log.red("Product does not exist");
			}
		}
		/// <summary>
		/// Enables saving on the PlayFab connection, then starts an asynchronous game save.
		/// </summary>
		IEnumerator OnPurchaseDelay(float DELAY)
		{
			yield return new WaitForSeconds(DELAY);
			PlayfabConnection connection = SocialManager.GetConnection<PlayfabConnection>();
			connection.CanSave = true;
			Game.Instance.SaveAsync();
		}

		/// <summary>
		/// Applies an entry without any store step: it deducts each cost modifier, then parses and
		/// applies the gain XML. The context strings are passed on to resource changes for item
		/// costs.
		/// </summary>
		protected virtual void PayInternal(CostGain costGain, string context = null, string contextId = null)
		{
			if (costGain.HasCost == true)
			{
				foreach (var pair in costGain.modifierDictionary)
				{
					string stringCost = null;
					XmlNode costNode = pair.Key;
					Modifier costModifier = pair.Value;
					// The XML node's element name picks how each cost is applied. A "sku" node
					// needs no local deduction.
					switch (costNode.Name)
					{
					case "itemModifier":
						stringCost = Collection.Factory.CreateXmlString (costNode);
						ItemModifier itemModifier = costModifier as ItemModifier;
						// TryToPay deducts only when CanPay holds, so an item cost that cannot be
						// covered is skipped here and the rest still runs.
						TryToPay (itemModifier, context, contextId);
						break;
					case "energyModifier":
						stringCost = Collection.Factory.CreateXmlString (costNode);
						EnergyModifier energyModifier = costModifier as EnergyModifier;
							// The cost XML is resolved against the entry's origin into a list of
							// objects. The energy modifier is added to each object in that list
							// that is a Person.
							var personsEnergyModifier = Filter.Parse (stringCost, costGain.origin);
							for (int j = 0; j < personsEnergyModifier.Count; j++) {
								var person = personsEnergyModifier [j] as Person;
								if (person != null) {
									PersonExtension.Add (person, energyModifier);
								}
							}
						break;
					case "skillModifier":
						stringCost = Collection.Factory.CreateXmlString (costNode);
						SkillModifier skillModifier = costModifier as SkillModifier;
						var personsSkillModifier = Filter.Parse (stringCost, costGain.origin);
							for (int j = 0; j < personsSkillModifier.Count; j++) {
								var person = personsSkillModifier [j] as Person;
								if (person != null) {
									PersonExtension.Add (person, skillModifier);
								}
							}
						break;
					case "sku":
						break;
					}
				}
			}

			if (costGain.HasGain == true)
			{
				// Gain.Parse runs with Commands.Origin set to the entry's origin. The previous
				// origin is restored afterwards, so code that runs later sees the same origin as
				// before.
				var origin = Commands.Origin;
				Commands.Origin = costGain.origin;//maintain the object origin
				Gain.Parse (Collection.Factory.CreateXmlString (costGain.gainNode));
				Commands.Origin = origin;
			}
		}

		public List<PriceTag> GetPriceTags(CostGain costGain)
		{
			return GetPriceTags(costGain.Modifiers);
		}

		/// <summary>
		/// Display data for one cost line: the amount, its text and an icon.
		/// </summary>
		[Serializable]
		public struct PriceTag
		{
			public float value;
			public string text;
			public Sprite icon;
			public override string ToString()
			{
				return string.Format("[PriceTag text={0} value={1} icon={2}]",
					text, value, icon);
			}
		}

		/// <summary>
		/// Builds one tag per modifier for tooltips and missing-resource popups. Key items produce
		/// no tag. The icon depends on the modifier type, and item modifiers use the item's own
		/// icon.
		/// </summary>
		public List<PriceTag> GetPriceTags(List<Modifier> modifiers)
		{
			var priceTags = new List<PriceTag>();
			foreach (var modifier in modifiers)
			{
				PriceTag tag = new PriceTag();
				ItemModifier itemModifier = modifier as ItemModifier;
				if (itemModifier != null && itemModifier.Item is Key)//if it is a Key, don't show in Tooltips or missing resource popup
				    {
				    continue;
				    }
				if (itemModifier != null)
				{
					tag.icon = Collection.GetIcon<Item>(itemModifier.Item);
				}
				EnergyModifier energyModifier = modifier as EnergyModifier;
				if (energyModifier != null)
				{
					tag.icon = Collection.GetIcon<string>("enT");;
				}
				SkillModifier skillModifier = modifier as SkillModifier;
				if (skillModifier != null)
				{
					switch (skillModifier.Type){
					case SkillType.EXPLORE:
						tag.icon = Collection.GetIcon<string>("exT");;
						break;
					case SkillType.FORAGE:
						tag.icon = Collection.GetIcon<string>("frT");;
						break;
					case SkillType.BUILD:
						tag.icon = Collection.GetIcon<string>("buT");;
						break;
					case SkillType.FIGHT:
						tag.icon = Collection.GetIcon<string>("fiT");;
						break;
					}
				}
				// The amount shown comes from the modifier's Add() result: current if it is
				// nonzero, otherwise max. If both are about zero, the tag keeps value 0 and no
				// text.
				var change = itemModifier != null ? 
					itemModifier.Add () : 
					modifier.Add ();
				if (Mathf.Approximately(change.current, 0f) == false)
				{
					tag.value = change.current;
					tag.text = change.current.ToString();
				}
				else if (Mathf.Approximately(change.max, 0f) == false)
				{
					tag.value = change.max;
					tag.text = change.max.ToString();
				}
				priceTags.Add(tag);
			}
			return priceTags;
		}
		#endregion
		#region Using Modifier
		/// <summary>
		/// Deducts the modifier's amount from its item as a Cost change, but only when CanPay
		/// allows it. Otherwise nothing changes and false is returned.
		/// </summary>
		public bool TryToPay(ItemModifier modifier, string context = null,  string contextId = null)
		{
			if (CanPay(modifier) == true)
			{
				modifier.Item.Change (modifier.Add (), ResourceChangeType.Cost, context, contextId);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Consumes the queue in order, as built by PurchaseQueue, and stops at the first payment
		/// that fails. Payments made before the failure stay applied, and the failed modifier has
		/// already been dequeued. A null or empty queue returns true.
		/// </summary>
		public bool TryToPay(Queue<ItemModifier> queue, string context = null, string contextId = null)
		{
			while (queue != null && queue.Count > 0)
			{
				var modifier = queue.Dequeue();
				var success = TryToPay(modifier, context, contextId);
				if (success == false)
				{
					return false;
				}
			}
			return true;
		}
		#endregion
		#region UsingCostGain
		/// <summary>
		/// Returns true only when the entry was paid. An entry that cannot be paid returns false,
		/// whether or not it is buyable.
		/// </summary>
		public bool TryToPay(CostGain costGain, string context = null, string contextId = null)
		{
			if (costGain == null)
			{
				return false;
			}
			UpdateCostGain(costGain);
			if (CanPay(costGain) == true)
			{
				Pay(costGain);
				return true;
			}
			else if (costGain.canBuy == true)
			{
				return false;
			}
			return false;
		}
		#endregion

	    /// <summary>
	    /// Gems count as always buyable. Any other item is buyable only if some shop entry grants
	    /// it.
	    /// </summary>
	    public virtual bool CanBuy(ItemModifier itemModifier)
	    {
	        if (itemModifier.Item.Id == "resource_gem") return true;
	        else return GetCostGainForObject(itemModifier.Item) != null;
        }

        public bool CanBuy(CostGain costGain)
        {
            UpdateCostGain(costGain);
            return costGain.canBuy;
        }

		public bool CanPay(CostGain costGain)
		{
			UpdateCostGain(costGain);
			return costGain.canPay;
		}

		/// <summary>
		/// Costs are negative amounts, so the item is affordable when stock plus cost is not below
		/// zero. For example, stock 10 with cost -12 gives -2, which is false. A cost of about zero
		/// is always affordable.
		/// </summary>
		public bool CanPay(ItemModifier modifier)
		{
			var available = modifier.Item.Amount.Current + modifier.Current;
			return (available >= 0 || Mathf.Approximately(modifier.Current, 0f));
		}

		/// <summary>
		/// Checks only the front of the queue, without removing it. An empty queue counts as
		/// affordable.
		/// </summary>
		public bool CanPay(Queue<ItemModifier> queue)
		{
			if (queue.Count == 0)
			{
				return true;
			}
			var modifier = queue.Peek();
			return CanPay(modifier);
		}


		#region Build / Instant Buy Methods
		/// <summary>
		/// Starts from the missing-resources buy info. When the build is unpaid and either cannot
		/// be paid, or contains a gem cost and can be paid, it switches to the all-gems costing.
		/// The rush cost for time and HP is always added before the final Calculate.
		/// </summary>
		public MissingInfo GetInstantBuyFull(Build build)
		{
			var info = MissingManager.instance.Buy(build);
			if (build.IsPayed() != true && build.CanPay() != true)
			{
				//missing resources will use no gems if there are still gems in the cost
				//so using gems values instead of supplies
				//this calculates max for supplies
				info = MissingManager.instance.CostInGems(build);
			}
			else if(build.ContainsGemCost() && build.CanPay() == true && build.IsPayed() != true)
			{
				info = MissingManager.instance.CostInGems(build);
			}

			var itemModifier = GetCostOfTimeAndHp(build);
			info.cost.Add(itemModifier);
			info = MissingManager.instance.Calculate(info);
			return info;
		}
		/// <summary>
		/// Same as GetInstantBuyFull but always keeps the plain missing-resources info.
		/// </summary>
		public MissingInfo GetInstantBuyMissing(Build build)
		{
			var info = MissingManager.instance.Buy(build);
			var itemModifier = GetCostOfTimeAndHp(build);
			info.cost.Add(itemModifier);
			info = MissingManager.instance.Calculate(info);
			return info;
		}
		public ItemModifier GetCostOfTimeAndHp(Build build)
		{
			/*
 			Minimum Rush Cost has a default value and as max duration multiplies
			and Max Rush Cost has a default value and a static increase over time until max is reached
			and the instant rush cost has a curve which changes it from min to max
			and the timing factor (between min/max) is multiplied by the duration remaining to get the gem cost
 			*/
			float levelOneFactorToUseIfMaxTierIsOne = 0.3f;
			int maxLevel = BuildManager.instance.GetMaxLevel(build);
			
			float minRushCost = GlobalSettings.GetValue(GlobalSettings.Category.INSTANT_BUY_MIN);
			float maxRushCost = GlobalSettings.GetValue(GlobalSettings.Category.INSTANT_BUY_MAX);
			float instantRushCostFactor = GlobalSettings.GetValue(GlobalSettings.Category.INSTANT_BUY_FACTOR);
			
			int tierLevel = build.Tier.Level;
			// A tier below 1 is treated as 1, so t is never zero or negative.
			if (tierLevel < 1)
				tierLevel = 1;
			// For example, tier 2 of 4 gives t = 0.5. A single-tier build would give t = 1 and is
			// overridden to 0.3 just below.
			float t = (float)tierLevel / (float)maxLevel;//range between 0 and 1 based on current level / max level
			if (tierLevel == maxLevel && tierLevel == 1)//if tier is max tier and max tier is first tier, then level/level is 1 and not correct so setting 1 / 1 to 0.3f
				t = levelOneFactorToUseIfMaxTierIsOne;

			float timeRemaining = (float)build.Duration.Countdown().TotalSeconds;
			float percentageComplete = build.Amount.Progress();
			float percentageRemaining = 1.0f - percentageComplete;
			float fullDuration = build.Amount.Max;
			float remainingDuration = percentageRemaining * fullDuration;

			float curveValue = buildCostCurve.Evaluate(t);
			float instantRushCost = Mathf.Ceil(minRushCost + (maxRushCost - minRushCost) * curveValue);
			// The product of countdown seconds and remaining duration is divided by the per-tier
			// cost. For example, if the curve maps t to 0.5 with a min of 10 and a max of 50,
			// instantRushCost is 30. The result is then priced through the rush tiers of
			// CalculateRushCost.
			int gemCost = Mathf.CeilToInt((timeRemaining * remainingDuration) / instantRushCost);
			ItemModifier gemCostModifier = CalculateRushCost(gemCost, 2);
			gemCostModifier.Current = gemCostModifier.Current * instantRushCostFactor;
			// Because costs are negative, this clamp keeps the gem cost between minRushCost and
			// 35000 gems.
			gemCostModifier.Current = Mathf.Clamp(gemCostModifier.Current, -35000, -minRushCost);
			return gemCostModifier;
		}
		/// <summary>
		/// Completes the build at once: it fills any unpaid costs and parts and the build amount,
		/// cancels the work in progress and runs the build command with no workers. Commands.Origin
		/// is set to the build for that command and then restored.
		/// </summary>
		public void BuyInstantly(Build build)
		{
			AnimationSequence.Add(Game.CloseToMain());
			if (build.IsPayed() == false)
			{
				if (build.Cost != null)
				{
					foreach (var itemAmount in build.Cost)
					{
						itemAmount.ChangeToFull();
					}
				}
				if (build.Parts != null)
				{
					foreach (var part in build.Parts)
					{
						part.ChangeToFull();
					}
				}
			}
			build.Amount.ChangeToFull();
			Base origin = Commands.Origin;
			Commands.Origin = build;
			Work.Cancel (build);
			Commands.WorkBuild(build, new List<Person>());
			Commands.Origin = origin;
			Game.ResourcesView.Refresh();
		}
		#endregion
		#region Buying Resources Methods
		/// <summary>
		/// Gives the cost of obtaining the missing amount. Gems return null because nothing
		/// converts into them. Priced resources return a gem cost, and parts return the cost of the
		/// shop entry that grants them. Anything else returns null.
		/// </summary>
		public ItemModifier Requires(ItemModifier modifier)
		{
			ItemModifier newModifier = null;
			Resource resource = modifier.Item as Resource;
			if (resource != null && resource.Id == "resource_gem")
			{
				return null;
			}
			if (resource != null)
			{
				newModifier = CalculateCost(modifier);
				return newModifier;
			}
			Part part = modifier.Item as Part;
			if (part != null)
			{
				var costGain = GetCostGainForObject(part);
				return costGain != null ? costGain.CostItemModifier : null;
			}
			return null;
		}



		public Queue<ItemModifier> PurchaseQueue(ItemModifier input)
		{
			return PurchaseQueue(new List<ItemModifier> { input });
		}
		/// <summary>
		/// Builds an ordered list of purchases: what must be bought first comes out of the queue
		/// first. The inputs are copied, so the caller's modifiers are not changed.
		/// </summary>
		public Queue<ItemModifier> PurchaseQueue(List<ItemModifier> input)
		{
			List<List<ItemModifier>> costOptions = new List<List<ItemModifier>>();
			var gemCosts = new List<ItemModifier>();
			var otherCosts = new List<ItemModifier>();
			for (int i = 0, iMax = input.Count; i < iMax; i++)
			{
				ItemModifier modifier = input[i];
				ItemModifier newModifier = new ItemModifier();
				newModifier.Item = modifier.Item;
				newModifier.Current = modifier.Current;
				if (modifier.Item.Id == "resource_gem")
				{
					gemCosts.Add(newModifier);
				}
				else
				{
					otherCosts.Add(newModifier);
				}
			}
			// Level 0 holds the non-gem costs. Each level's unaffordable items add a new level
			// listing what is required to buy them. The list grows while the loop runs, so chains
			// such as a part that costs a resource that costs gems are followed to the end.
			costOptions.Add(otherCosts);
			//goal is to add missing gems in a separate transaction
			for (int i = 0; i < costOptions.Count; i++)
			{
				List<ItemModifier> buyOrder = costOptions[i];
				List<ItemModifier> newBuyOrder = null;
				foreach (var item in buyOrder)
				{
					if (CanPay(item) == false)
					{
						ItemModifier missing = item.Missing();
						ItemModifier newCost = Requires(missing);
						// Once the item is known to be short, the copy keeps only the amount that
						// Missing() reports, so only the shortfall is bought later.
						item.Current = missing.Current;
						if (newCost != null)
						{
							if (newBuyOrder == null)
							{
								newBuyOrder = new List<ItemModifier>();
								costOptions.Add(newBuyOrder);
							}
							newBuyOrder.Add(newCost);
						}
					}
				}
			}

			// Walks the levels from deepest to shallowest and merges equal items into one queued
			// modifier. For example, with an unaffordable wood cost that converts to gems, the
			// levels are [wood] and [gems], and the queue comes out as gems, then wood.
			Queue<ItemModifier> purchaseOrder = new Queue<ItemModifier>();
			ItemModifier purchaseModifier = null;
			while (costOptions.Count > 0)
			{
				for (int i = costOptions.Count - 1; i >= 0; i--)
				{
					List<ItemModifier> option = costOptions[i];
					bool purchase = false;
					// A new purchase starts from the last entry of the current level. Gem inputs
					// are folded into a gem purchase in the branch below.
					if (purchaseModifier == null && option.Count > 0)
					{
						purchaseModifier = new ItemModifier();
						purchaseModifier.Item = option[option.Count - 1].Item;
						purchaseOrder.Enqueue(purchaseModifier);
					}
					else if (gemCosts.Count > 0)
					{
						purchaseModifier = new ItemModifier();
						purchaseModifier.Item = (Item)Collection.GetObject<Resource>("resource_gem");
						purchaseOrder.Enqueue(purchaseModifier);
					}

					if (purchaseModifier != null)
					{
						if (gemCosts.Count > 0)
						{
							for (int g = gemCosts.Count - 1; g >= 0; g--)
							{
								ItemModifier gemCost = gemCosts[g];
								if (gemCost.Item == purchaseModifier.Item &&
								    purchaseModifier.Item.Id == "resource_gem")
								{
									purchaseModifier.Change(gemCost.Add());
									gemCosts.Remove(gemCost);
								}
							}
						}
					}
					for (int j = option.Count - 1; j >= 0; j--)
					{
						ItemModifier currCost = option[j];
						if (currCost.Item == purchaseModifier.Item)
						{
							purchase = true;
							if (purchaseModifier.Item.Id == "resource_gem")
							{
								purchaseModifier.Change(currCost.Add());
							}
							else
							{

								purchaseModifier.Change(currCost.Remove());
							}
							option.Remove(currCost);
						}
					}
					if (option.Count == 0)
					{
						costOptions.Remove(option);
					}
					// A level with nothing matching the current purchase resets it, so the next
					// pass of the while loop starts a new purchase for that level's items.
					if (purchase == false && costOptions.Count > 0)
					{
						purchaseModifier = null;
					}
				}
				if (costOptions.Count == 0)
				{
					break;
				}
			}
			costOptions.Clear();
			return purchaseOrder;
		}

		/// <summary>
		/// Reads the resource's weight setting as a percentage, so a setting of 50 gives 0.5.
		/// Unlisted ids use the food factor.
		/// </summary>
		public float GetResourceWeight(Resource resource)
		{
			GlobalSettings.Category category;
			if (resourceFactors.TryGetValue(resource.Id, out category) == false)
			{
				category = GlobalSettings.Category.RESOURCE_FACTOR_FOOD;
			}
			return GlobalSettings.GetValue(category) / 100f;
		}

		/// <summary>
		/// Converts a resource amount to a negative gem cost by linear interpolation inside the
		/// bracket that holds the amount, divided by the resource weight. Items without a weight
		/// setting are returned as the same instance.
		/// </summary>
		public ItemModifier CalculateCost(ItemModifier modifier)
		{
			if (resourceFactors.ContainsKey(modifier.Item.Id) == false)
			{
				return modifier;
			}
			float amount = Mathf.Abs(modifier.Current);
			int currentIndex = 0;
			int nextIndex = 0;
			float minRes = 0;
			float maxRes = 0;
			float minGems = 0;
			float maxGems = 0;
			//use range to see where amount falls between
			//get cost of range for amount, round up to integer
			float resourceWeight = GetResourceWeight(modifier.Item as Resource);
			// Tries brackets [0,1] through [5,6] and stops at the first one that contains the
			// amount. An amount past every bracket uses the last bracket, extrapolating along its
			// slope.
			for (int i = 1; i < resourceRanges.Count; i++)
			{
				currentIndex = nextIndex;
				nextIndex = i;
				minRes = GlobalSettings.GetValue(resourceRanges[currentIndex]);
				maxRes = GlobalSettings.GetValue(resourceRanges[nextIndex]);
				minGems = GlobalSettings.GetValue(gemRanges[currentIndex]);
				maxGems = GlobalSettings.GetValue(gemRanges[nextIndex]);
				if (amount >= minRes &&
				   amount <= maxRes)
				{
					break;
				}
			}

			// For example, a bracket of 100 to 500 resources costing 5 to 15 gems, with amount 300
			// and weight 0.5, gives (200 / 40 + 5) / 0.5 = 20, so the result is -20 gems.
			float costRatio = ((amount - minRes) / ((maxRes - minRes) / (maxGems - minGems)) + minGems) / resourceWeight;

			float costFactor = Mathf.Ceil(costRatio);//round up margin to avoid buying too much res and avoid giving gems while no resources were bought
			ItemModifier newModifier = new ItemModifier();
			newModifier.Item = (Item)Collection.GetObject<Resource>("resource_gem");
			newModifier.Current = -costFactor;
			return newModifier;
		}

		/// <summary>
		/// Only a ShopCostGain has a gain modifier to refill. Any other CostGain, or null, gives
		/// null.
		/// </summary>
		public ItemModifier CalculateRefill(CostGain costGain, float percent = 1)
		{
			if (costGain == null)
			{
				return null;
			}
			var shopCostGain = costGain as ShopCostGain;
			if (shopCostGain != null)
			{
				UpdateCostGain(shopCostGain);
				return CalculateRefill(shopCostGain.GainItemModifier, percent);
			}
			return null;
		}

		/// <summary>
		/// Writes the result into the modifier it is given and returns that same instance. The
		/// amount is the smaller of percent of max and the free space: max 100, current 70 and
		/// percent 0.5 give min(50, 30) = 30.
		/// </summary>
		public ItemModifier CalculateRefill(ItemModifier modifier, float percent = 1)
		{
			float maxPossible = modifier.Item.Amount.Max * percent;
			float amountCanAfford = Mathf.Min(maxPossible, modifier.Item.Amount.Max - modifier.Item.Amount.Current);
			modifier.Current = amountCanAfford;
			return modifier;
		}

		public ItemModifier CalculateHalfCost(int duration)
		{
			float halfRushCost = 9;
			// A VersionOverride that enables half rush cost takes precedence over the
			// RUSH_HALF_COST setting.
			if (Collection.CookBook.VersionOverride != null && Collection.CookBook.VersionOverride.UseHalfRushCost)
				halfRushCost = Collection.CookBook.VersionOverride.HalfRushCost;
			else
				halfRushCost = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_HALF_COST);
			int rangeOne = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_1);
			ItemModifier instantModifier = new ItemModifier();
			instantModifier.Item = (Item)Collection.GetObject<Resource>("resource_gem");
			// Durations up to RUSH_RANGE_1 seconds cost nothing. Longer ones cost a flat
			// halfRushCost gems.
			instantModifier.Current = duration > rangeOne ? -halfRushCost : 0;
			return instantModifier;
		}

		/// <summary>
		/// With no one assigned, the full projected duration is priced. Otherwise the projected
		/// countdown is priced.
		/// </summary>
		public ItemModifier CalculateHalfCost(Location location)
		{
			if (location == null)
			{
				return null;
			}
			if (location.Assignment == null ||
				location.Assignment.People == null ||
				location.Assignment.People.Count == 0)
			{
				return CalculateHalfCost((int)location.ProjectedDuration().TotalSeconds);
			}
			return CalculateHalfCost((int)location.ProjectedCountdown().TotalSeconds);
		}

		public ItemModifier CalculateRushCost(Location location)
		{
			if (location == null)
			{
				return null;
			}
			if (location.Assignment == null ||
				location.Assignment.People == null ||
				location.Assignment.People.Count == 0)
			{
				return CalculateRushCost((int)location.ProjectedDuration().TotalSeconds, 2);
			}
			return CalculateRushCost((int)location.ProjectedCountdown().TotalSeconds, 2);
		}

		/// <summary>
		/// Charges each second by the tier it falls in: above RUSH_RANGE_3 at RUSH_FACTOR_3, from
		/// RUSH_RANGE_2 to RUSH_RANGE_3 at RUSH_FACTOR_2, and from RUSH_RANGE_1 to RUSH_RANGE_2 at
		/// RUSH_FACTOR_1. Seconds up to RUSH_RANGE_1 are free. This assumes the ranges are in
		/// ascending order.
		/// </summary>
		public ItemModifier CalculateRushCost(int duration, int scale = 2)
		{
			ItemModifier instantModifier = new ItemModifier();
			instantModifier.Item = (Item)Collection.GetObject<Resource>("resource_gem");
			int instantAmount = 0;
			int factorThree = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_3);
			int factorTwo = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_FACTOR_3);
			int rangeTwo = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_2);
			int factorOne = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_FACTOR_2);
			int rangeOne = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_1);
			int factorZero = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_FACTOR_1);
			if (duration > factorThree)
			{
				instantAmount += factorTwo * (duration - factorThree);
				duration = factorThree;
			}
			if (rangeTwo < duration &&
			    duration <= factorThree)
			{
				instantAmount += factorOne * (duration - rangeTwo);
				duration = rangeTwo;
			}
			if (rangeOne < duration &&
			    duration <= rangeTwo)
			{
				instantAmount += factorZero * (duration - rangeOne);
				duration = 0;
			}
			// For example, ranges 60/600/3600 with factors 100/50/20 and a duration of 4000 give
			// 8000 + 150000 + 54000 = 212000. Then 212000 * 2 / 6000 = 70.67, which rounds up to
			// -71 gems.
			instantModifier.Current = -Mathf.Ceil(instantAmount * scale / 6000f);
			return instantModifier;
		}

		/// <summary>
		/// Inverse of the triangular number, scaled and mirrored for negative values: 30 with scale
		/// 5 gives x = 6, y = (7 - 1) / 2 = 3, and a result of 15.
		/// </summary>
		private float RushCostDiminishingReturns(float val, float scale)
		{
			if (val < 0f)
			{
				return -RushCostDiminishingReturns(-val, scale);
			}
			float x = val / scale;
			float y = (Mathf.Sqrt(8 * x + 1) - 1) / 2;
			return y * scale;
		}

        /// <summary>
        /// Each weight whose running start lies below the draw adds one gem. With weights
        /// 0.6/0.3/0.1, the result is 1 gem about 60% of the time, 2 about 30% and 3 about 10%. It
        /// is 0 only when the draw is exactly 0.
        /// </summary>
        public ItemModifier GenerateGems()
		{
			ItemModifier modifier = new ItemModifier();
			modifier.Item = (Item)Collection.GetObject<Resource>("resource_gem");
			float amount = 0;
            float maxChance = 0;
            gemGenerationChance.ForEach(chance =>
            {
                maxChance += chance;
            });
            float random = UnityEngine.Random.Range(0f, maxChance);
            float currentChance = 0;
            gemGenerationChance.ForEach(chance =>
            {
                amount += currentChance < random ? 1 : 0;
                currentChance += chance;
            }); 
            modifier.Current = amount;
			return modifier;
		}

		/// <summary>
		/// Raising Random.value to the exponent biases results toward min, and an exponent of 0
		/// always gives max. For example, min 2, max 10, exponent 4 and a roll of 0.5 give 2 + 8 *
		/// 0.0625 = 2.5, which RoundToInt rounds to 2.
		/// </summary>
		public ItemModifier GenerateGems(int min, int max, int exponent = 4 )
		{
		    ItemModifier modifier = new ItemModifier();
			modifier.Item = (Item)Collection.GetObject<Resource>("resource_gem");
            min = Mathf.Max(0, min);
            max = Mathf.Max(min, max);
            modifier.Current = Mathf.RoundToInt(min + (max - min) * Mathf.Pow(UnityEngine.Random.value, Mathf.Clamp(exponent, 0, 100)));
            return modifier;
        }
		#endregion
	}
}
