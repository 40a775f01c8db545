using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The island map layout: fixed slots of the content explores (by index in the map file) and
	/// dynamic slots for friend and hunt explores.
	/// </summary>
	[ProtoContract]
	public class Map
	{
		[ProtoMember(1)]
		public string Id { get; set; }

		[ProtoMember(2)]
		public float TileWidth { get; set; }

		[ProtoMember(3)]
		public float TileHeight { get; set; }

		[ProtoMember(4)]
		public int NumOfHorizontalTiles { get; set; }

		[ProtoMember(5)]
		public int NumOfVerticalTiles { get; set; }

		[ProtoMember(6, AsReference = true)]
		public Dictionary<int, Slot> FixedSlots { get; set; }

		[ProtoMember(7, AsReference = true)]
		public Dictionary<int, Slot> DynamicSlots { get; set; }

		public Map()
		{
			FixedSlots = new Dictionary<int, Slot>();
			DynamicSlots = new Dictionary<int, Slot>();
		}
	}
}
