using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Lock state of an object (see LockExtension): State is locked, Count how often it was
	/// unlocked (0 = sealed), Blacklisted hides it during live events. May be shared by two
	/// objects (a hunt explore and its discover), so it is stored by reference.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Lock
	{
		[ProtoMember(1)]
		public bool State { get; set; }

		[ProtoMember(2)]
		public int Count { get; set; }

		[ProtoMember(3)]
		public bool Blacklisted { get; set; }
	}
}
