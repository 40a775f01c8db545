using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Settings that an addendum cookbook (A/B test) overrides: the rush type, the steam engine
	/// and the half rush cost.
	/// </summary>
	[ProtoContract]
	public class VersionOverride
	{
		[ProtoMember(1)]
		public RushType RushType { get; set; }

		[ProtoMember(2)]
		public bool UseSteamEngine { get; set; }

		[ProtoMember(3)]
		public bool UseHalfRushCost { get; set; }

		[ProtoMember(4)]
		public int HalfRushCost { get; set; }
	}
}
