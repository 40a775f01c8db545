using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Something that is owned in a quantity (Amount is the stock): resources, hats, tools, parts,
	/// keys, buffs, food and consumables. ItemExtension holds the rules.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(Resource))]
	[ProtoInclude(101, typeof(Hat))]
	[ProtoInclude(102, typeof(Tool))]
	[ProtoInclude(103, typeof(Part))]
	[ProtoInclude(104, typeof(Key))]
	[ProtoInclude(105, typeof(Buff))]
	[ProtoInclude(106, typeof(Food))]
	[ProtoInclude(107, typeof(Consume))]
	public class Item : Base
	{
	}
}
