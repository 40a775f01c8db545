using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place on the map: first discovered (Discover), then searched again and again (Search);
	/// its Amount, Duration and Cost point at the current stage. It owns a map slot.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(FriendExplore))]
	[ProtoInclude(101, typeof(HuntExplore))]
	public class Explore : Location, IBindable
	{
		[ProtoMember(1, AsReference = true)]
		public Discover Discover { get; set; }

		[ProtoMember(2, AsReference = true)]
		public Search Search { get; set; }

		[ProtoMember(3)]
		public int UseCount { get; set; }

		[ProtoMember(4)]
		public int SlotId { get; set; }
	}
}
