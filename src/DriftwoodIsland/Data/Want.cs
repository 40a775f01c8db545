using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A rule of the cookbook: when one of its triggers fires and its checks pass, its gains are
	/// applied (Commands.TriggerWants, Gain). Amount counts the uses left; Version is the cookbook
	/// version that introduced it.
	/// </summary>
	[ProtoContract]
	public class Want : Base
	{
		[ProtoMember(1)]
		public string Content { get; set; }

		[ProtoMember(2)]
		public int Version { get; set; }
	}
}
