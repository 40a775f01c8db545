using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A machine driven by a crew: its skills are the crew's summed skills plus its items'
	/// modifiers (PersonExtension.Calculate).
	/// </summary>
	[ProtoContract]
	public class Mech : Person
	{
		[ProtoMember(1, AsReference = true)]
		public List<Person> Crew { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<Item> Items { get; set; }
	}
}
