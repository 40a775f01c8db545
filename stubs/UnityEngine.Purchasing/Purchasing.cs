// Stand-in for UnityEngine.Purchasing (Unity IAP): a local store that answers every purchase unpaid; only a test's call to StandInStore.ApprovePurchase approves one.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
	}

	/// <summary>
	/// Has no values here; Unity IAP names reasons such as PurchasingUnavailable and
	/// NoProductsAvailable.
	/// </summary>
	public enum InitializationFailureReason
	{
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
	}

	public enum ProductType
	{
		Consumable,
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	/// <summary>Store-specific ids of one product, by store name.</summary>
	public class IDs
	{
		internal readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores) {
				byStore[store] = id;
			}
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId;
			// The stand-in store plays the Google Play store, whose receipt form the callers read.
			if (storeIDs == null || !storeIDs.byStore.TryGetValue(GooglePlay.Name, out storeId)) {
				storeId = id;
			}
			products.Add(new ProductDefinition(id, storeId, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public readonly string id;
		public readonly string storeSpecificId;
		public readonly ProductType type;

		internal ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public readonly decimal localizedPrice;
		public readonly string isoCurrencyCode;

		internal ProductMetadata(decimal localizedPrice, string isoCurrencyCode)
		{
			this.localizedPrice = localizedPrice;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true here; in Unity IAP it depends on what the store reports for the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id);
		}

		public Product WithStoreSpecificID(string id)
		{
			return Array.Find(all, p => p.definition.storeSpecificId == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Initializes the local store at once with the products the builder added.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore.Initialize(listener, builder);
		}
	}

	/// <summary>
	/// The local store behind UnityPurchasing. Every purchase the game starts fails with PaymentDeclined;
	/// ApprovePurchase is for tests only.
	/// </summary>
	public class StandInStore : IStoreController, IExtensionProvider
	{
		/// <summary>The one price the stand-in store shows for each product.</summary>
		const decimal Price = 0.99m;
		const string Currency = "USD";

		static StandInStore current;
		static readonly HashSet<string> approved = new HashSet<string>();

		readonly IStoreListener listener;

		public ProductCollection products { get; private set; }

		StandInStore(IStoreListener listener, ConfigurationBuilder builder)
		{
			this.listener = listener;
			// Every product gets the same fixed price and currency, where Unity IAP reads them
			// from the store's listing.
			products = new ProductCollection(builder.products
				.ConvertAll(d => new Product(d, new ProductMetadata(Price, Currency))).ToArray());
		}

		internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			current = new StandInStore(listener, builder);
			// The listener is called before Initialize returns, whereas Unity IAP calls back only
			// once the store has answered.
			listener.OnInitialized(current, current);
		}

		public void InitiatePurchase(string productId)
		{
			Product product = products.WithID(productId);
			if (product == null) {
				throw new ArgumentException("Unknown product " + productId);
			}
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		/// <summary>
		/// Does nothing here; in Unity IAP this finishes with the store a purchase that
		/// ProcessPurchase left Pending.
		/// </summary>
		public void ConfirmPendingPurchase(Product product)
		{
		}

		/// <summary>
		/// Tests only: the store approves a purchase of the product and hands it to the listener's
		/// ProcessPurchase with a Google Play style receipt; returns what the listener answered.
		/// </summary>
		public static PurchaseProcessingResult ApprovePurchase(string productId)
		{
			if (current == null) {
				throw new InvalidOperationException("The store is not initialized");
			}
			Product product = current.products.WithID(productId);
			if (product == null) {
				throw new ArgumentException("Unknown product " + productId);
			}
			string transactionId = "standin." + Guid.NewGuid().ToString("N");
			approved.Add(transactionId);
			string purchase = MiniJSON.Json.Serialize(new Dictionary<string, object> {
				{ "orderId", transactionId },
				{ "productId", product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseToken", transactionId },
			});
			// The signature is left empty, where Google Play signs the purchase JSON.
			string payload = MiniJSON.Json.Serialize(new Dictionary<string, object> {
				{ "json", purchase },
				{ "signature", "" },
			});
			product.transactionID = transactionId;
			product.receipt = MiniJSON.Json.Serialize(new Dictionary<string, object> {
				{ "Store", GooglePlay.Name },
				{ "TransactionID", transactionId },
				{ "Payload", payload },
			});
			return current.listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		/// <summary>Whether the transaction is one that ApprovePurchase approved (for receipt checks).</summary>
		internal static bool IsApproved(string transactionId)
		{
			return transactionId != null && approved.Contains(transactionId);
		}
	}
}
