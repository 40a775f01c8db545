/*
 * Shows a buyable survivor in the shop. It uses a pooled character model, a name and description,
 * energy and skills, and a price. Purchases go through ShopManager. When resources are short, the
 * missing-resources dialog opens and runs the purchase again afterwards.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class PersonShopItemView : ShopItemView<ShopItem>
	{
		[SerializeField]
		[Space]
		private TextMeshProUGUI priceText;

		[SerializeField]
		private TextMeshProUGUI personName;

		[SerializeField]
		private RectTransform characterContainer;

		[SerializeField]
		private RectTransform sizeReference;

		[SerializeField]
		private EnergyView energyView;

		[SerializeField]
		private SkillListView skillListView;

		[SerializeField]
		public RectTransform AnimationTarget;

		private CharacterView characterView;

		public override void Init()
		{
			base.Init();
			if (characterView == null)
			{
				// Takes a CharacterView from the "views" pool under the container. Clear returns
				// it to the pool.
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<CharacterView>();
				characterView.transform.localScale = Vector3.one;
				characterView.Init();
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			if (characterView == null)
			{
				// Refresh can run before Init, so the character view is created here when it is
				// missing.
				Init();
			}
			// Rebuilds the cost data from the model each time, which overwrites any earlier
			// costGain.
			costGain = new ShopCostGain(model, model);
			string text = string.Empty;
			foreach (ShopManager.PriceTag priceTag in ShopManager.instance.GetPriceTags(CostGain))
			{
				// Each pass overwrites the text, so only the last price tag is shown.
				text = DisplayUtil.ToString(priceTag);
			}
			Person person = Collection.GetObject<Person>(costGain.gainId);
			characterView.Person = person;
			if (characterView.Person != null)
			{
				// Scales the character to half the reference image height. A 400 reference gives
				// 200, and a character 100 high gets scale 2.
				float num = sizeReference.GetComponent<Image>().preferredHeight * 0.5f;
				float height = (characterView.transform as RectTransform).rect.height;
				float num2 = num / height;
				characterContainer.localScale = Vector2.one;
				characterContainer.localScale = new Vector2(num2, num2);
			}
			personName.text = $"{person.DescriptionInfo.Title}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{person.DescriptionInfo.Description}</color></size></font>";
			// The energy view receives its own Energy object with the person's Max, RawCurrent and
			// Min, not the person's instance.
			Energy energy = new Energy();
			energy.Max = person.Energy.Max;
			energy.RawCurrent = person.Energy.RawCurrent;
			energy.Min = person.Energy.Min;
			energyView.Energy = energy;
			skillListView.Person = person;
			priceText.text = text;
		}

		public override void Clear()
		{
			if (characterView != null)
			{
				PoolManager.Pools["views"].Despawn(characterView.transform);
				// Re-initializes the pooled view before dropping it, so the next user gets a view
				// without this person.
				characterView.Init();
				characterView = null;
			}
			base.Clear();
		}

		public void OnBuyClick()
		{
			// Blocks repeat purchases: buying is turned off as soon as payment starts.
			if (!EnableBuying)
			{
				return;
			}
			if (ShopManager.instance.CanPay(CostGain))
			{
				EnableBuying = false;
				ShopManager.instance.TryToPay(CostGain, null, null);
				// Counts spent gems only when the cost resource is resource_gem, as the integer
				// part of its Current; any other cost gives 0 and no GemsSpent event.
				int num = (!(CostGain.CostItemModifier.Item.Id == "resource_gem")) ? 0 : ((int)CostGain.CostItemModifier.Current);
				if (num != 0)
				{
					AnalyticsManager.GemsSpent("Buy a character from shop", costGain.ShopItem.Id, Mathf.Abs(num));
				}
				AnalyticsManager.EconomyTransaction("Buy Survivor", $"{(int)CostGain.CostItemModifier.Current} {CostGain.CostItemModifier.Item.Id}, {"unlocks"} {costGain.gainId} ", num, "Shop Screen - Survivors section");
			}
			else
			{
				MissingInfo missingInfo = MissingManager.instance.Buy(CostGain);
				if (!missingInfo.canBuy)
				{
					ToastView.instance.AddToast(Localization.Get(166), 2.5f);
				}
				// Once the missing resources are covered, the dialog calls OnBuyClick again, which
				// retries the whole purchase check.
				missingInfo.callback = new System.Action(OnBuyClick);
				MissingView.instance.Show(missingInfo);
			}
		}
	}
}
