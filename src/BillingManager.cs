/*
 * Sets up in-app purchasing for gem and value-pack products and reports store outcomes to
 * listeners through OnPurchase. InitInternal builds a catalogue from gem shop items plus fixed
 * value packs, keyed by sku, and passes it to UnityPurchasing, which later calls OnInitialized or
 * OnInitializeFailed. Purchase starts one transaction at a time, tracked in _purchasing, and the
 * store answers through ProcessPurchase or OnPurchaseFailed. When a KongregateConnection exists,
 * receipts are checked through it and may stay Pending until OnVerifyReceipt and
 * ConfirmPendingPurchase finish them; without one, purchases complete at once. Redeem requests
 * made before the store is ready are held and replayed after initialization.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using System.Xml;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using Kongregate;
using Fabric.Crashlytics;

/// <summary>
/// Scene-persistent singleton that is also the Unity IAP store listener, so the store's callbacks
/// all arrive on this object.
/// </summary>
public class BillingManager : MonoBehaviour, IStoreListener {

	private static BillingManager _instance;
	public static BillingManager instance {
		get { return _instance; }
	}

	/// <summary>
	/// Static so that Init can record the request before any BillingManager exists; Start then
	/// finds the flag set and initializes.
	/// </summary>
	private static bool initRequest = false;

	private IStoreController controller;
	private IExtensionProvider extensions;
	
	/// <summary>
	/// Catalogue keyed by sku, which is also the product id given to AddProduct, so a store
	/// Product's definition.id looks up its entry here. Indexer lookups throw KeyNotFoundException
	/// for an id that was never registered.
	/// </summary>
	private Dictionary<string,BillingProduct> products = new Dictionary<string,BillingProduct>();
	
	/// <summary>
	/// Non-null only while a purchase started by Purchase is in flight; each outcome path clears
	/// it.
	/// </summary>
	private BillingProduct _purchasing = null;

	/// <summary>
	/// Store products awaiting remote receipt verification, keyed by transaction id and filled in
	/// ProcessPurchase; the setter replaces the whole dictionary.
	/// </summary>
	private Dictionary<string, Product> pendingPurchases = new Dictionary<string, Product>();
	public Dictionary<string, Product> PendingPurchases {
		get { return pendingPurchases; }
		set { pendingPurchases = value; }
	}

	/// <summary>
	/// Set by TryToRedeem when the store is not ready yet; OnInitialized clears it and runs
	/// TryToRedeem again.
	/// </summary>
	private bool delayedRedeemRequest = false;

	public PurchaseEvent OnPurchase = new PurchaseEvent();

	/// <summary>
	/// Only the first instance becomes the singleton; any later one returns here without
	/// initializing.
	/// </summary>
	void Start() {
		if (_instance != null) { return; }
		_instance = this;

		DontDestroyOnLoad(gameObject);
		InitInternal();
	}

	/// <summary>
	/// Initialization needs both this request and a live instance, so whichever of Init and Start
	/// happens last starts it.
	/// </summary>
	public static void Init() {
		initRequest = true;

		if (_instance != null) {
			_instance.InitInternal();
		}
	}

	/// <summary>
	/// Must complete at most once per instance: a second run would call products.Add with skus
	/// already present and throw ArgumentException.
	/// </summary>
	private void InitInternal() {
		if (_instance == null || !initRequest) {
			return;
		}
		
		// Only gem items become store products; every other shop item type is skipped.
		List<ShopItem> shopItems = Collection.GetShopItems().FindAll(SI => SI.Type == ShopItemType.Gem);
		
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		for (var i=0; i<shopItems.Count; i++) {
			// Content must be XML holding a product element with name and discount attributes and
			// google, amazon and apple children, a cost element with a sku attribute, and a gain
			// element with a value attribute. A missing node or attribute throws here.
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(shopItems[i].Content);
			BillingProduct p = new BillingProduct();
			var prodNode = xml.DocumentElement.SelectSingleNode("//product");
			p.title = prodNode.Attributes["name"].Value;
			p.googleId = prodNode.SelectSingleNode("google").InnerText;
			p.amazonId = prodNode.SelectSingleNode("amazon").InnerText;
			p.appleId = prodNode.SelectSingleNode("apple").InnerText;
			p.sku = xml.DocumentElement.SelectSingleNode("//cost").Attributes["sku"].Value;

			// For the listed skus the Google and Apple ids read from the XML are replaced with
			// these fixed ids; any other sku keeps its XML ids. The Amazon id is never replaced.
			switch (p.sku) {
				case "gems.first":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t01_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t01_hard";
					break;
				case "gems.second":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t02_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t02_hard";
					break;
				case "gems.third":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t05_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t05_hard";
					break;
				case "gems.fourth":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t10_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t10_hard";
					break;
				case "gems.fifth":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t20_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t20_hard";
					break;
				case "gems.sixth":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t50_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t50_hard";
					break;
				case "gems.seventh":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t60_hard";
					p.appleId = "com.kongregate.mobile.tinkerisland.t60_hard";
					break;
				case "gems.disc.05":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t05_disc";
					p.appleId = "com.kongregate.mobile.tinkerisland.t05_disc";
					break;
				case "gems.disc.10":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t10_disc";
					p.appleId = "com.kongregate.mobile.tinkerisland.t10_disc";
					break;
				case "gems.disc.20":
					p.googleId = "com.kongregate.mobile.tinkerisland.google.t20_disc";
					p.appleId = "com.kongregate.mobile.tinkerisland.t20_disc";
					break;
			}

			// A discount text that does not parse, for example "abc", leaves the discount at 0;
			// the attribute itself must still exist.
			if (!float.TryParse(prodNode.Attributes["discount"].Value, out p.discount)) {
				p.discount = 0.0f;
			}

			// A gem count that does not parse falls back to 0, like the discount above.
			if (!int.TryParse(xml.DocumentElement.SelectSingleNode("//gain").Attributes["value"].Value, out p.gems)) {
				p.gems = 0;
			}

			// Add throws if two gem items share a sku, which stops the rest of initialization.
			products.Add(p.sku, p);

			// Only the Google Play and Apple App Store ids are mapped to the sku, so the store
			// resolves this product on those two stores.
			var ids = new IDs();
			ids.Add(p.googleId, GooglePlay.Name);
			ids.Add(p.appleId, AppleAppStore.Name);

			builder.AddProduct(p.sku, ProductType.Consumable, ids);
		}

		// Value packs come in pairs: a ".discount" sku with discount 0.5 and a plain sku with
		// discount 0, each with its own store ids and a gem count of 0. The same create, add and
		// register steps repeat for packs one through eight.
		var bonus1 = new BillingProduct();
		bonus1.title = "Value Pack 1 (discount)";
		bonus1.sku = "valuepack.first.discount";
		bonus1.googleId = "com.kongregate.mobile.tinkerisland.google.t08_nbp";
		bonus1.appleId = "com.kongregate.mobile.tinkerisland.t08_nbp";
		bonus1.discount = 0.5f;
		bonus1.gems = 0;
		products.Add(bonus1.sku, bonus1);

		var bonus1ids = new IDs();
		bonus1ids.Add(bonus1.googleId, GooglePlay.Name);
		bonus1ids.Add(bonus1.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus1.sku, ProductType.Consumable, bonus1ids);

		bonus1 = new BillingProduct();
		bonus1.title = "Value Pack 1";
		bonus1.sku = "valuepack.first";
		bonus1.googleId = "com.kongregate.mobile.tinkerisland.google.t16_nbp_no_disc";
		bonus1.appleId = "com.kongregate.mobile.tinkerisland.t16_nbp_no_disc";
		bonus1.discount = 0f;
		bonus1.gems = 0;
		products.Add(bonus1.sku, bonus1);

		bonus1ids = new IDs();
		bonus1ids.Add(bonus1.googleId, GooglePlay.Name);
		bonus1ids.Add(bonus1.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus1.sku, ProductType.Consumable, bonus1ids);

		var bonus2 = new BillingProduct();
		bonus2.title = "Value Pack 2 (discount)";
		bonus2.sku = "valuepack.second.discount";
		bonus2.googleId = "com.kongregate.mobile.tinkerisland.google.t15_vp2_discount";
		bonus2.appleId = "com.kongregate.mobile.tinkerisland.t15_vp2_discount";
		bonus2.discount = 0.5f;
		bonus2.gems = 0;
		products.Add(bonus2.sku, bonus2);

		var bonus2ids = new IDs();
		bonus2ids.Add(bonus2.googleId, GooglePlay.Name);
		bonus2ids.Add(bonus2.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus2.sku, ProductType.Consumable, bonus2ids);

		bonus2 = new BillingProduct();
		bonus2.title = "Value Pack 2";
		bonus2.sku = "valuepack.second";
		bonus2.googleId = "com.kongregate.mobile.tinkerisland.google.t30_vp2_no_disc";
		bonus2.appleId = "com.kongregate.mobile.tinkerisland.t30_vp2_no_disc";
		bonus2.discount = 0f;
		bonus2.gems = 0;
		products.Add(bonus2.sku, bonus2);

		bonus2ids = new IDs();
		bonus2ids.Add(bonus2.googleId, GooglePlay.Name);
		bonus2ids.Add(bonus2.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus2.sku, ProductType.Consumable, bonus2ids);

		var bonus3 = new BillingProduct();
		bonus3.title = "Value Pack 3 (discount)";
		bonus3.sku = "valuepack.third.discount";
		bonus3.googleId = "com.kongregate.mobile.tinkerisland.google.t20_vp3_discount";
		bonus3.appleId = "com.kongregate.mobile.tinkerisland.t20_vp3_discount";
		bonus3.discount = 0.5f;
		bonus3.gems = 0;
		products.Add(bonus3.sku, bonus3);

		var bonus3ids = new IDs();
		bonus3ids.Add(bonus3.googleId, GooglePlay.Name);
		bonus3ids.Add(bonus3.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus3.sku, ProductType.Consumable, bonus3ids);

		bonus3 = new BillingProduct();
		bonus3.title = "Value Pack 3";
		bonus3.sku = "valuepack.third";
		bonus3.googleId = "com.kongregate.mobile.tinkerisland.google.t40_vp3_no_disc";
		bonus3.appleId = "com.kongregate.mobile.tinkerisland.t40_vp3_no_disc";
		bonus3.discount = 0f;
		bonus3.gems = 0;
		products.Add(bonus3.sku, bonus3);

		bonus3ids = new IDs();
		bonus3ids.Add(bonus3.googleId, GooglePlay.Name);
		bonus3ids.Add(bonus3.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus3.sku, ProductType.Consumable, bonus3ids);

		var bonus4 = new BillingProduct();
		bonus4.title = "Value Pack 4 (discount)";
		bonus4.sku = "valuepack.fourth.discount";
		bonus4.googleId = "com.kongregate.mobile.tinkerisland.google.t20_vp4_discount";
		bonus4.appleId = "com.kongregate.mobile.tinkerisland.t20_vp4_discount";
		bonus4.discount = 0.5f;
		bonus4.gems = 0;
		products.Add(bonus4.sku, bonus4);

		var bonus4ids = new IDs();
		bonus4ids.Add(bonus4.googleId, GooglePlay.Name);
		bonus4ids.Add(bonus4.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus4.sku, ProductType.Consumable, bonus4ids);

		bonus4 = new BillingProduct();
		bonus4.title = "Value Pack 4";
		bonus4.sku = "valuepack.fourth";
		bonus4.googleId = "com.kongregate.mobile.tinkerisland.google.t40_vp4_no_disc";
		bonus4.appleId = "com.kongregate.mobile.tinkerisland.t40_vp4_no_disc";
		bonus4.discount = 0f;
		bonus4.gems = 0;
		products.Add(bonus4.sku, bonus4);

		bonus4ids = new IDs();
		bonus4ids.Add(bonus4.googleId, GooglePlay.Name);
		bonus4ids.Add(bonus4.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus4.sku, ProductType.Consumable, bonus4ids);

		var bonus5 = new BillingProduct();
		bonus5.title = "Value Pack 5 (discount)";
		bonus5.sku = "valuepack.fifth.discount";
		bonus5.googleId = "com.kongregate.mobile.tinkerisland.google.t08_vp5_discount";
		bonus5.appleId = "com.kongregate.mobile.tinkerisland.t08_vp5_discount";
		bonus5.discount = 0.5f;
		bonus5.gems = 0;
		products.Add(bonus5.sku, bonus5);

		var bonus5ids = new IDs();
		bonus5ids.Add(bonus5.googleId, GooglePlay.Name);
		bonus5ids.Add(bonus5.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus5.sku, ProductType.Consumable, bonus5ids);

		bonus5 = new BillingProduct();
		bonus5.title = "Value Pack 5";
		bonus5.sku = "valuepack.fifth";
		bonus5.googleId = "com.kongregate.mobile.tinkerisland.google.t16_vp5_no_disc";
		bonus5.appleId = "com.kongregate.mobile.tinkerisland.t16_vp5_no_disc";
		bonus5.discount = 0f;
		bonus5.gems = 0;
		products.Add(bonus5.sku, bonus5);

		bonus5ids = new IDs();
		bonus5ids.Add(bonus5.googleId, GooglePlay.Name);
		bonus5ids.Add(bonus5.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus5.sku, ProductType.Consumable, bonus5ids);

		var bonus6 = new BillingProduct();
		bonus6.title = "Value Pack 6 (discount)";
		bonus6.sku = "valuepack.sixth.discount";
		bonus6.googleId = "com.kongregate.mobile.tinkerisland.google.t08_vp6_discount";
		bonus6.appleId = "com.kongregate.mobile.tinkerisland.t08_vp6_discount";
		bonus6.discount = 0.5f;
		bonus6.gems = 0;
		products.Add(bonus6.sku, bonus6);

		var bonus6ids = new IDs();
		bonus6ids.Add(bonus6.googleId, GooglePlay.Name);
		bonus6ids.Add(bonus6.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus6.sku, ProductType.Consumable, bonus6ids);

		bonus6 = new BillingProduct();
		bonus6.title = "Value Pack 6";
		bonus6.sku = "valuepack.sixth";
		bonus6.googleId = "com.kongregate.mobile.tinkerisland.google.t16_vp6_no_disc";
		bonus6.appleId = "com.kongregate.mobile.tinkerisland.t16_vp6_no_disc";
		bonus6.discount = 0f;
		bonus6.gems = 0;
		products.Add(bonus6.sku, bonus6);

		bonus6ids = new IDs();
		bonus6ids.Add(bonus6.googleId, GooglePlay.Name);
		bonus6ids.Add(bonus6.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus6.sku, ProductType.Consumable, bonus6ids);

		var bonus7 = new BillingProduct();
		bonus7.title = "Value Pack 7 (discount)";
		bonus7.sku = "valuepack.seventh.discount";
		bonus7.googleId = "com.kongregate.mobile.tinkerisland.google.t10_vp7_discount";
		bonus7.appleId = "com.kongregate.mobile.tinkerisland.t10_vp7_discount";
		bonus7.discount = 0.5f;
		bonus7.gems = 0;
		products.Add(bonus7.sku, bonus7);

		var bonus7ids = new IDs();
		bonus7ids.Add(bonus7.googleId, GooglePlay.Name);
		bonus7ids.Add(bonus7.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus7.sku, ProductType.Consumable, bonus7ids);

		bonus7 = new BillingProduct();
		bonus7.title = "Value Pack 7";
		bonus7.sku = "valuepack.seventh";
		bonus7.googleId = "com.kongregate.mobile.tinkerisland.google.t20_vp7_no_disc";
		bonus7.appleId = "com.kongregate.mobile.tinkerisland.t20_vp7_no_disc";
		bonus7.discount = 0f;
		bonus7.gems = 0;
		products.Add(bonus7.sku, bonus7);

		bonus7ids = new IDs();
		bonus7ids.Add(bonus7.googleId, GooglePlay.Name);
		bonus7ids.Add(bonus7.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus7.sku, ProductType.Consumable, bonus7ids);
		
		var bonus8 = new BillingProduct();
		bonus8.title = "Value Pack 8 (discount)";
		bonus8.sku = "valuepack.eighth.discount";
		bonus8.googleId = "com.kongregate.mobile.tinkerisland.google.t03_vp8_discount";
		bonus8.appleId = "com.kongregate.mobile.tinkerisland.t03_vp8_discount";
		bonus8.discount = 0.5f;
		bonus8.gems = 0;
		products.Add(bonus8.sku, bonus8);
		
		var bonus8ids = new IDs();
		bonus8ids.Add(bonus8.googleId, GooglePlay.Name);
		bonus8ids.Add(bonus8.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus8.sku, ProductType.Consumable, bonus8ids);
		
		bonus8 = new BillingProduct();
		bonus8.title = "Value Pack 8";
		bonus8.sku = "valuepack.eighth";
		bonus8.googleId = "com.kongregate.mobile.tinkerisland.google.t06_vp8_no_disc";
		bonus8.appleId = "com.kongregate.mobile.tinkerisland.t06_vp8_no_disc";
		bonus8.discount = 0f;
		bonus8.gems = 0;
		products.Add(bonus8.sku, bonus8);
		
		bonus8ids = new IDs();
		bonus8ids.Add(bonus8.googleId, GooglePlay.Name);
		bonus8ids.Add(bonus8.appleId, AppleAppStore.Name);
		builder.AddProduct(bonus8.sku, ProductType.Consumable, bonus8ids);

		// Asynchronous: the catalogue is not usable for buying until OnInitialized runs, and
		// IsInitialized stays false until then.
		UnityPurchasing.Initialize(this, builder);
	}
	
	/// <summary>
	/// Scans every store product for a matching transaction id and skips those with an empty one.
	/// Needs OnInitialized to have run first, because controller is dereferenced directly; returns
	/// null when nothing matches.
	/// </summary>
	public BillingProduct GetProductWithTransactionId(string transactionId) {
		foreach (Product p in controller.products.all) {
			if (String.IsNullOrEmpty(p.transactionID)) {
				continue;
			}
			if (p.transactionID == transactionId) {
				return products[p.definition.id];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Maps a store-specific id back to its sku. Needs an initialized controller, and a store id
	/// that resolves to no product ends in an exception rather than a null result.
	/// </summary>
	public BillingProduct GetProductWithStoreId(string STORE_ID) {
		return products[controller.products.WithStoreSpecificID(STORE_ID).definition.id];
	}
	
	/// <summary>
	/// Compares by reference against the Product bound to each entry, so it finds nothing for
	/// entries not yet bound by OnInitialized or GetProductWithSku. Null input returns null.
	/// </summary>
	public BillingProduct GetBillingProduct(Product product) {
		if (product != null) {
			foreach (BillingProduct bp in products.Values) {
				if (bp.product == product) {
					return bp;
				}
			}
		}
		
		// Couldn't find it
		return null;
	}
	
	/// <summary>
	/// Returns null for an empty or unknown sku. An entry whose Product was never bound gets bound
	/// here by sku if the controller is ready; a lookup exception is logged and the entry returned
	/// unbound.
	/// </summary>
	public BillingProduct GetProductWithSku(string SKU) {
		if (String.IsNullOrEmpty(SKU)) {
			return null;
		}
		
		BillingProduct bp = null;
		if (products.TryGetValue(SKU, out bp)) {
			if (bp.product == null && controller != null && controller.products != null) {
				try {
					bp.product = controller.products.WithID(SKU);
				} catch (System.Exception e) {
					Debug.LogException(e);
				}
			}
			
			return bp;
		}
		
		// Couldn't find by the sku
		return null;
	}
	
	/// <summary>
	/// Both are set together in OnInitialized, so either being null means the store is not ready.
	/// </summary>
	public bool IsInitialized {
		get { return controller != null && extensions != null; }
	}

	/// <summary>
	/// Binds each catalogue entry to the store's Product of the same id, which GetBillingProduct
	/// and Purchase depend on, then replays a redeem request made too early.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		this.controller = controller;
		this.extensions = extensions;
		
		if (controller.products != null) {
			foreach (BillingProduct b in products.Values) {
				b.product = controller.products.WithID(b.sku);
			}
		}
		
		if (delayedRedeemRequest) {
			delayedRedeemRequest = false;
			TryToRedeem();
		}
	}
	
	/// <summary>
	/// Before initialization this only records the request; OnInitialized calls it again once the
	/// store is ready.
	/// </summary>
	public void TryToRedeem() {
		if (!IsInitialized) {
			delayedRedeemRequest = true;
			return;
		}
		
		foreach (Product p in controller.products.all) {
			// Products holding a receipt but no transaction id are confirmed and reported as
			// successful purchases.
			if (p.hasReceipt && String.IsNullOrEmpty(p.transactionID)) {
				controller.ConfirmPendingPurchase(p);
				this.OnPurchase.Invoke(true, products[p.definition.id]);
			}
		}
	}

	/// <summary>
	/// Only logs; IsInitialized stays false, so Purchase does nothing and TryToRedeem keeps
	/// deferring.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error) {
		Crashlytics.Log("Billing initialization failed: " + error);
	}
	
	/// <summary>
	/// Does nothing before initialization. The store answers later through ProcessPurchase or
	/// OnPurchaseFailed.
	/// </summary>
	public void Purchase(string SKU) {
		if (!IsInitialized) {
			return;
		}
		
		BillingProduct bp = GetProductWithSku(SKU);
		// Also rejects when a purchase is already in flight; that path clears _purchasing, so a
		// following call can start a new one.
		if (_purchasing != null || bp == null || bp.product == null || bp.product.availableToPurchase == false) {
			Debug.Log(_purchasing != null);
			_purchasing = null;
			return;
		}
		
		_purchasing = bp;
		
		// With a connection present it is told about the purchase before the store flow begins.
		KongregateConnection kCon = SocialManager.GetConnection<KongregateConnection>();
		if (kCon != null) {
			kCon.Purchase(bp);
		}
		
		Debug.Log("*** BillingManager.Purchase(" + SKU +"), " + _purchasing.product.definition.id);
		controller.InitiatePurchase(_purchasing.sku);
	}

	/// <summary>
	/// Store callback for a completed transaction. Returning Pending keeps the transaction open
	/// until ConfirmPendingPurchase; Complete closes it.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs EVENT) {
		KongregateConnection kCon = SocialManager.GetConnection<KongregateConnection>();
		if (kCon != null) {
			BillingProduct bp = GetBillingProduct(EVENT.purchasedProduct);
			if (bp != null) {
				pendingPurchases[EVENT.purchasedProduct.transactionID] = EVENT.purchasedProduct;
				// The receipt is JSON whose Payload field is itself JSON carrying the purchase
				// data and its signature. If either parse or a lookup yields null, the following
				// lines throw.
				var purchaseInfo = Kongregate.Json.Deserialize(EVENT.purchasedProduct.receipt) as Dictionary<string, object>;
				var purchasePayload = Kongregate.Json.Deserialize(purchaseInfo["Payload"] as string) as Dictionary<string, object>;
				string json = purchasePayload["json"] as string;
				string signature = purchasePayload["signature"] as string;

				if (EVENT.purchasedProduct.hasReceipt) {
					Debug.Log("*** BillingManager.ProcessPurchase(): Receipt: " + EVENT.purchasedProduct.receipt);
					// On local success, remote verification runs and its outcome arrives later
					// through OnVerifyReceipt; the transaction stays open meanwhile.
					if (kCon.CheckAndroidReciept(json)) {
						// Local receipt check succeeded, now to verify it remotely
						Debug.Log("*** BillingManager.ProcessPurchase(): Verification in progress");
						kCon.VerifyReceiptAndroid(json, signature);
						return PurchaseProcessingResult.Pending;
					}

					// Local receipt check failed :(
					Debug.Log("*** BillingManager.ProcessPurchase(): Verification failed, skipping it");
					// A failed local check still reports the purchase through the connection as a
					// success without a receipt and closes the transaction, but OnPurchase is not
					// invoked here.
					kCon.PurchaseSuccessNoReceipt(products[EVENT.purchasedProduct.definition.id]);
					return PurchaseProcessingResult.Complete;
				}
				
				// No receipt, declare that the purchase has failed
				Debug.Log("*** BillingManager.ProcessPurchase(): No receipt, canceling purchase");
				OnPurchase.Invoke(false, products[EVENT.purchasedProduct.definition.id]);
				_purchasing = null;
				kCon.PurchaseFailed(products[EVENT.purchasedProduct.definition.id], EVENT.purchasedProduct.transactionID);
				return PurchaseProcessingResult.Complete;
			}

			// A product missing from the catalogue is closed without any OnPurchase event.
			return PurchaseProcessingResult.Complete;
		} else {
			// Without a connection there is no receipt check: the purchase is reported as
			// successful and closed immediately.
			OnPurchase.Invoke(true, products[EVENT.purchasedProduct.definition.id]);
			_purchasing = null;
			return PurchaseProcessingResult.Complete;
		}
	}
	
	/// <summary>
	/// Reports the failure to the connection with the reason text, frees the in-flight slot and
	/// notifies listeners. A product id missing from the catalogue makes the lookup throw before
	/// listeners are told.
	/// </summary>
	public void OnPurchaseFailed(Product PRODUCT, PurchaseFailureReason REASON) {
		KongregateConnection kCon = SocialManager.GetConnection<KongregateConnection>();
		if (kCon != null) {
			kCon.PurchaseFailed(products[PRODUCT.definition.id], REASON.ToString());
		}
		
		_purchasing = null;
		OnPurchase.Invoke(false, products[PRODUCT.definition.id]);
	}
	
	/// <summary>
	/// Called with the remote verification result. If the store is no longer ready, listeners get a
	/// failure with a null product instead of the result.
	/// </summary>
	public void OnVerifyReceipt(BillingProduct PRODUCT, bool SUCCESS) {
		_purchasing = null;

		if (!IsInitialized) {
			// Invalid state at this point, fire with failure
			OnPurchase.Invoke(false, null);		
			return;
		}
		
		OnPurchase.Invoke(SUCCESS, PRODUCT);
	}

	/// <summary>
	/// Closes a transaction left Pending by ProcessPurchase. Needs an initialized controller and an
	/// entry already bound to its store Product.
	/// </summary>
	public void ConfirmPendingPurchase(BillingProduct billingProduct) {
		controller.ConfirmPendingPurchase(billingProduct.product);
	}
}
