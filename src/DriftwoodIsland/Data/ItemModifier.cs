using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Changes the stock of an item.
	/// </summary>
	[ProtoContract]
	public class ItemModifier : Modifier
	{
		[ProtoMember(1, AsReference = true)]
		public Item Item { get; set; }
	}
}
