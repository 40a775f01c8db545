using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The explore of the running hunt (HuntManager makes it), on a dynamic map slot.
	/// </summary>
	[ProtoContract]
	public class HuntExplore : Explore
	{
	}
}
