using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The search stage of an explore, after discovery: time and cost of one trip, and the parts
	/// that can be found there.
	/// </summary>
	[ProtoContract]
	public class Search : Base
	{
		[ProtoMember(1, AsReference = true)]
		public List<ItemAmount> Cost { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<ItemAmount> Parts { get; set; }

		[ProtoMember(3, AsReference = true)]
		public List<ItemModifier> DynamicCost { get; set; }
	}
}
