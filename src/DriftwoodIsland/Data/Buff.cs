using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A buff (a pearl, a medicine): its skill and energy modifiers are given to people.
	/// </summary>
	[ProtoContract]
	public class Buff : Item
	{
		[ProtoMember(1)]
		public List<Modifier> Modifiers { get; set; }
	}
}
