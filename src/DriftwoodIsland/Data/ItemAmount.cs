using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An amount of one item (a cost, a part, a forage yield); Chance is the probability of a gain
	/// (1 when the cookbook gives none).
	/// </summary>
	[ProtoContract]
	public class ItemAmount : Amount
	{
		[ProtoMember(1, AsReference = true)]
		public Item Item { get; set; }

		[ProtoMember(2)]
		public float Chance { get; set; }
	}
}
