using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The tier of a build: its family id ("house", "fire"...), level, build-menu category, sort
	/// order among generated builds, and whether it shows in the camp.
	/// </summary>
	[ProtoContract]
	public class Tier
	{
		[ProtoMember(1)]
		public string Id { get; set; }

		[ProtoMember(2)]
		public int Level { get; set; }

		[ProtoMember(3)]
		public BuildCategory Category { get; set; }

		[ProtoMember(4)]
		public int Order { get; set; }

		[ProtoMember(5)]
		public bool Visible { get; set; }
	}
}
