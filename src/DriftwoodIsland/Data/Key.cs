using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A key item that unlocks content; an invisible key is not listed.
	/// </summary>
	[ProtoContract]
	public class Key : Item
	{
		[ProtoMember(1)]
		public bool Visible { get; set; }
	}
}
