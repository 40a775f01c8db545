using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An explore made for a friend, placed on a dynamic map slot.
	/// </summary>
	[ProtoContract]
	public class FriendExplore : Explore
	{
		/// <summary>
		/// The slot of old saves, from before friend explores were bound by slot id; the upgrade
		/// moves the explore to a free slot near it and clears the link.
		/// </summary>
		[ProtoMember(1, AsReference = true)]
		public Slot _LegacySlot { get; set; }
	}
}
