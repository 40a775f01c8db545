using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A part found while searching, needed by builds.
	/// </summary>
	[ProtoContract]
	public class Part : Item
	{
		[ProtoMember(1)]
		public PartType Type { get; set; }
	}
}
