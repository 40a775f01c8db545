using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A person's health: empty means dead.
	/// </summary>
	[ProtoContract]
	public class Energy : Amount
	{
	}
}
