using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The recovery place of one person (id person.Id + "_rehab"); its duration grows with the
	/// world's death counter, whose value at the last death it keeps.
	/// </summary>
	[ProtoContract]
	public class Rehab : Location
	{
		[ProtoMember(1)]
		public int DeathCounter { get; set; }
	}
}
