using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A consumable item.
	/// </summary>
	[ProtoContract]
	public class Consume : Item
	{
	}
}
