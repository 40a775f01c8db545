using UnityEngine.Events;

/// <summary>
/// A store purchase ended: whether it succeeded, and the product.
/// </summary>
public class PurchaseEvent : UnityEvent<bool, BillingProduct>
{
}
