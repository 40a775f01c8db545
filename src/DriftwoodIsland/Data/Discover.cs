using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The discovery stage of an explore: progress (Amount), time and cost of one trip.
	/// </summary>
	[ProtoContract]
	public class Discover : Base
	{
		[ProtoMember(1, AsReference = true)]
		public List<ItemAmount> Cost { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<ItemModifier> DynamicCost { get; set; }
	}
}
