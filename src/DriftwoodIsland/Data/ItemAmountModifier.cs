using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Changes an item amount (a cost or a yield).
	/// </summary>
	[ProtoContract]
	public class ItemAmountModifier : Modifier
	{
	}
}
