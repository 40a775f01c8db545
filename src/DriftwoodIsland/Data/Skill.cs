using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// One skill of a person; hidden skills are not shown.
	/// </summary>
	[ProtoContract]
	public class Skill : Amount
	{
		[ProtoMember(1)]
		public SkillType Type { get; set; }

		[ProtoMember(2)]
		public bool IsHidden { get; set; }
	}
}
