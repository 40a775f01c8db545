using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A food item.
	/// </summary>
	[ProtoContract]
	public class Food : Item
	{
	}
}
