using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A tool: held by a person, it adds its skill modifiers; Layout tells how it is drawn.
	/// </summary>
	[ProtoContract]
	public class Tool : Item
	{
		[ProtoMember(1)]
		public List<SkillModifier> SkillModifiers { get; set; }

		[ProtoMember(2)]
		public ItemLayout Layout { get; set; }
	}
}
