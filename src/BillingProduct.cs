using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// A gem pack or value pack of the store (BillingManager): its sku, the store ids, the gems it
/// gives and its discount, and the store's product once the store is initialized.
/// </summary>
public class BillingProduct
{
	public string sku;
	public string appleId;
	public string googleId;
	public string amazonId;
	public string title;
	public int gems;
	public float discount;
	public Product product;

	/// <summary>
	/// The purchase fields for analytics, as JSON; the gems count only once the purchase has
	/// succeeded.
	/// </summary>
	public string GetAnalyticsField(bool success)
	{
		return MiniJSON.Json.Serialize(new Dictionary<string, object>()
			{
				{ "sku", sku },
				{ "title", title },
				{ "gems", success ? gems : 0 },
				{ "discount", discount }
			});
	}
}
