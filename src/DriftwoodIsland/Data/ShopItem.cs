using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An offer of the shop: Content is its XML with the cost and the gain (read by ShopCostGain);
	/// Dependency names the offer it waits for.
	/// </summary>
	[ProtoContract]
	public class ShopItem : Base
	{
		[ProtoMember(1)]
		public ShopItemType Type { get; set; }

		[ProtoMember(2)]
		public string Content { get; set; }

		[ProtoMember(3)]
		public string Dependency { get; set; }
	}
}
