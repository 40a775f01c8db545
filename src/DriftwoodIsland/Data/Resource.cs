using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A resource (wood, food, gems, essence...).
	/// </summary>
	[ProtoContract]
	public class Resource : Item
	{
	}
}
