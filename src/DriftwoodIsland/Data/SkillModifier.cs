using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Changes one skill of a person.
	/// </summary>
	[ProtoContract]
	public class SkillModifier : Modifier
	{
		[ProtoMember(1)]
		public SkillType Type { get; set; }
	}
}
