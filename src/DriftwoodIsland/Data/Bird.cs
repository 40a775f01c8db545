using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A bird from the garden: Type is its main skill, Rarity scales its skills and energy.
	/// </summary>
	[ProtoContract]
	public class Bird : Person
	{
		[ProtoMember(1)]
		public RarityType Rarity { get; set; }

		[ProtoMember(2)]
		public SkillType Type { get; set; }
	}
}
