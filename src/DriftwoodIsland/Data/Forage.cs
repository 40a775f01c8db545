using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place where people gather an item: ItemAmount is what one trip yields.
	/// </summary>
	[ProtoContract]
	public class Forage : Location
	{
		[ProtoMember(1, AsReference = true)]
		public ItemAmount ItemAmount { get; set; }
	}
}
