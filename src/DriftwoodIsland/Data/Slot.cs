using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place on the camp or the map layout: position and size, and the build or explore that
	/// owns it (SlotExtension links both ways). A camp slot is listed both in Camp.Slots and in
	/// Camp.Tiers, so it is stored by reference.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Slot
	{
		/// <summary>
		/// The id of the object the layout file puts here.
		/// </summary>
		[ProtoMember(1)]
		public string Id { get; set; }

		[ProtoMember(2)]
		public int SlotId { get; set; }

		public IBindable Owner { get; set; }

		[ProtoMember(4)]
		public float PosX { get; set; }

		[ProtoMember(5)]
		public float PosY { get; set; }

		[ProtoMember(6)]
		public float SizeX { get; set; }

		[ProtoMember(7)]
		public float SizeY { get; set; }

		/// <summary>
		/// Old saves: the friend explore that stood here (see FriendExplore._LegacySlot).
		/// </summary>
		[ProtoMember(8, AsReference = true)]
		public Explore _LegacyExplore { get; set; }

		/// <summary>
		/// The owner as saved (every owner is a Build or an Explore, so a Base).
		/// </summary>
		[ProtoMember(3, AsReference = true)]
		private Base SavedOwner
		{
			get { return Owner as Base; }
			set { Owner = value as IBindable; }
		}
	}
}
