using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A hat: worn by a person, it adds its skill modifiers; Layout tells how it is drawn.
	/// </summary>
	[ProtoContract]
	public class Hat : Item
	{
		[ProtoMember(1)]
		public List<SkillModifier> SkillModifiers { get; set; }

		[ProtoMember(2)]
		public ItemLayout Layout { get; set; }
	}
}
