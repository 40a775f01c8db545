/*
 * Shop entry for a buyable character. Init spawns a pooled character view, and Refresh calls Init
 * again if that view is missing. Refresh scales the character to a reference image, fills in the
 * name, skills and progress track, and switches the button between buy and unlock looks depending
 * on whether the player holds enough of the cost item. Clear returns the character view to the
 * pool. OnBuyClick pays through the shop manager and logs an economy transaction, or opens the
 * card pack view when the player cannot pay.
 */
using System;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace DriftwoodIsland
{
    public class EssenceShopItemView : ShopItemView<ShopItem>
    {
        [Space]
        [SerializeField] private Button button;
        [SerializeField] private Sprite buySprite;
        [SerializeField] private Sprite unlockSprite;
        [SerializeField] private TextMeshProUGUI priceText;
		
		[SerializeField] private TextMeshProUGUI personName;
        [SerializeField] private RectTransform characterContainer;
		[SerializeField] private RectTransform sizeReference;        
		[SerializeField] private SkillListView skillListView;
        [SerializeField] public RectTransform AnimationTarget;

		[SerializeField] private EssenceStatView essenceStatView;
		
		[Space]
		[SerializeField] private ComplexFontColor buyColor;
		[SerializeField] private ComplexFontColor unlockColor;
		
		private CharacterView characterView;
		private bool canBuy;
        public bool CanBuy { get { return canBuy; } }

        public override void Init ()
        {
            base.Init ();
            
            if(characterView == null)
            {
                // The null check in Init keeps repeated calls from spawning a second character
                // under the container.
                characterView = PoolManager.Pools["views"].Spawn ("CharacterView", characterContainer.transform).GetComponent<CharacterView> ();
                characterView.transform.localScale = Vector3.one;
                characterView.Init ();
            }
        }

        public override void Refresh ()
		{
			base.Refresh();

			if(characterView == null)
			{
				Init();
			}
			
			// Rebuilt on every refresh so the cost and the gained person follow the current model.
			costGain = new ShopCostGain(model, model);
			
			Person person = Collection.GetObject<Person> (costGain.gainId);
			characterView.Person = person;

            if (characterView.Person != null)
            {
                float height = sizeReference.GetComponent<Image>().preferredHeight * 0.5f; // AnimationUI is 0.5f smaller
                float characterHeight = (characterView.transform as RectTransform).rect.height;
                // Worked example: a reference image 400 high gives a height of 200, and a
                // character 500 high then gets a uniform container scale of 0.4.
                float characterScale = height / characterHeight;
                characterContainer.localScale = Vector2.one;
                characterContainer.localScale = new Vector2 (characterScale, characterScale);
            }

			// Title on the first line, description beneath it in a smaller font and a fixed color.
			personName.text = string.Format ("{0}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", person.DescriptionInfo.Title, person.DescriptionInfo.Description);

			skillListView.Person = person;
			
			// Abs makes the comparison work even when the modifier is stored as a negative
			// deduction.
			float cost = Math.Abs(costGain.CostItemModifier.Current);
			float currentAmount = costGain.CostItemModifier.Item.Amount.Current;
			
			// Approximately counts an amount that equals the cost despite float rounding.
			canBuy = cost <= currentAmount || Mathf.Approximately(cost, currentAmount);
			// Track fill is the fraction owned: holding 30 toward a cost of 120 gives 0.25, and it
			// is full once affordable.
			float width = canBuy ? 1f : currentAmount / cost;
			
			if (canBuy)
			{
				button.image.overrideSprite = unlockSprite;
				priceText.text = Localization.Get(541).ToUpper();
				priceText.color = FontManager.Data.GetShaderColor(unlockColor);
			}
			else
			{
				button.image.overrideSprite = buySprite;
				priceText.text = Localization.Get(206).ToUpper();
				priceText.color = FontManager.Data.GetShaderColor(buyColor);
			}

			essenceStatView.UpdateTrack(width);
		}

        public override void Clear ()
        {
            if (characterView != null)
            {
                // After despawning, the view is re-initialised for its next use, and the field is
                // nulled so the next Refresh spawns a new one through Init.
                PoolManager.Pools["views"].Despawn (characterView.transform);
                characterView.Init ();
                characterView = null;
            }

            base.Clear ();
        }

        public void OnBuyClick ()
        {
			// EnableBuying is cleared before paying, so repeated clicks cannot start a second
			// purchase.
			if (!EnableBuying)
				return;

			if(ShopManager.instance.CanPay (CostGain))
			{
				EnableBuying = false;
				
				ShopManager.instance.TryToPay (CostGain, null, null);
				
				string purchaseItem = CostGain.CostItemModifier.Item.Id;
				// Only gem purchases report a nonzero amount to analytics; the modifier value is
				// truncated to int.
				int purchaseAmount = purchaseItem == "resource_gem" ? (int) CostGain.CostItemModifier.Current : 0;
                AnalyticsManager.EconomyTransaction
                    ("Buy Survivor", string.Format ("{0} {1}, {2} {3} ",(int) CostGain.CostItemModifier.Current, purchaseItem, "unlocks", costGain.gainId) , purchaseAmount, "Shop Screen - Survivors section");
            }
			else
			{
				// When the player cannot pay, the card pack view is shown instead.
				CardPackView.instance.Show ();
				return;
			}
        }
    }
}
