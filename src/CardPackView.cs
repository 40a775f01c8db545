/*
 * Sells one card pack for gems and plays its reveal. Show resets the dialog to its buy state and
 * builds a price tag from a negative gem modifier. OnBuyClick pays, creates the pack, switches to
 * the pack container and starts Flow. Flow instantiates the pack animation, scales in the reward
 * panel, applies the pack through GardenHelper and refreshes the shop. While Flow runs, `done` is
 * false and Hide does nothing, so the dialog cannot close halfway through a reveal.
 */
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardPackView : DialogView {
	public static CardPackView instance;

	/// <summary>
	/// Seconds to wait before the instantiated pack animation is shown; cardPanelDelay is the
	/// further wait before the reward panel appears.
	/// </summary>
	[SerializeField] private float cardAnimationDelay;
	[SerializeField] private float cardPanelDelay;
	public TextMeshProUGUI buyText;
	public Image buyImage;
	public Image okImage;

	protected ItemModifier price;

	private bool done;

	public RectTransform packContainer;
	public RectTransform buyContainer;

	public CardPackAnimation panel;
	private GameObject anim;
	List<CardInfo> currentCardPack;

	/// <summary>
	/// Blocks a second purchase after a successful buy until Show resets it.
	/// </summary>
	protected bool enableBuying = true;
	protected bool bought = true;

	protected override void Awake() {
		base.Awake();

		instance = this;
	}

	public override void Show() {
		OnShowStart();
		RectTransform trans = transform as RectTransform;

		// Killing running tweens first stops a previous open tween from fighting the new 62-to-350
		// height tween.
		trans.DOKill();
		trans.sizeDelta = new Vector2(trans.sizeDelta.x, 62);
		trans.DOSizeDelta(new Vector2(trans.sizeDelta.x, 350), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);

		buyContainer.gameObject.SetActive(true);
		packContainer.gameObject.SetActive(false);
		buyImage.gameObject.SetActive(true);
		okImage.gameObject.SetActive(false);

		enableBuying = true;

		done = true;
		price = new ItemModifier();
		price.Item = Collection.GetObject<Resource>("resource_gem");
		// The cost is stored negated as a spend, e.g. a setting of 50 gives Current -50, and the
		// same modifier is later paid and passed to GardenHelper.
		price.Current = -GlobalSettings.GetValue(GlobalSettings.Category.CARD_PACK_COST);
		var priceTag = ShopManager.instance.GetPriceTags(new List<Modifier> { price })[0];
		var buyTextContent = DisplayUtil.ToString(priceTag, true, true, false);

		buyText.text = buyTextContent;
		panel.gameObject.SetActive(false);

		currentCardPack = null;
	}

	protected override void OnShowEnd() {
		base.OnShowEnd();
	}

	IEnumerator Flow() {
		done = false;

		var go = Resources.Load<GameObject>("UI_card_pack");
		anim = Instantiate(go);

		// The clone stays inactive and is parented with worldPositionStays false, so it takes
		// packContainer's layout before it becomes visible.
		anim.SetActive(false);
		anim.transform.SetParent(packContainer, false);
		go = null;

		yield return new WaitForSeconds(cardAnimationDelay);
		anim.SetActive(true);
		yield return new WaitForSeconds(cardPanelDelay);

		panel.gameObject.SetActive(true);

		panel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		panel.SetReward(currentCardPack);
		yield return panel.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();

		panel.SetReward(currentCardPack);

		// The pack is applied only after the panel has finished scaling in.
		GardenHelper.OpenCardPackFromStore(currentCardPack, price);

		done = true;
		
		anim.SetActive(false);
		
		Game.ShopView.Refresh();
		yield return null;
	}

	public override void Hide() {
		if (done) {
			base.Hide();
			currentCardPack = null;
		}
	}

	protected override void OnHideEnd() {
		base.OnHideEnd();

		panel.Clear();
		panel.gameObject.SetActive(false);

		if (anim != null)
			Destroy(anim);

		// Asks Unity to release assets loaded through Resources that nothing references any more.
		Resources.UnloadUnusedAssets();
	}

	public void OnBuyClick() {
		if (!enableBuying)
			return;

		// When the player can pay, the price is paid before the pack is created.
		if (ShopManager.instance.CanPay(price)) {
			enableBuying = false;
			
			ShopManager.instance.TryToPay(price, "Buy card pack", "buyCardPack");
			currentCardPack = GardenHelper.CreateCardPack();

			buyContainer.gameObject.SetActive(false);
			packContainer.gameObject.SetActive(true);
			buyImage.gameObject.SetActive(false);
			okImage.gameObject.SetActive(true);
			StartCoroutine(Flow());
		} else {
			var missing = MissingManager.instance.Buy(price);
			// Passing OnBuyClick as the callback retries the purchase once the missing resources
			// are obtained.
			missing.callback = OnBuyClick;
			MissingView.instance.Show(missing);
		}
	}
}
