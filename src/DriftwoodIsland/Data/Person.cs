using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A survivor: energy (health), skills, equipment and the assignment it works in. Charge, when
	/// limited, is the number of uses left (a generated worker). From/ToLocation mark a move between
	/// locations. Vanilla people count for the averages of PeopleHelper. PersonExtension holds the
	/// rules.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(Bird))]
	[ProtoInclude(101, typeof(Mech))]
	public class Person : Base
	{
		[ProtoMember(1, AsReference = true)]
		public Energy Energy { get; set; }

		[ProtoMember(2, AsReference = true)]
		public Amount Charge { get; set; }

		[ProtoMember(3, AsReference = true)]
		public List<Skill> Skills { get; set; }

		[ProtoMember(4)]
		public Equipment Equipment { get; set; }

		[ProtoMember(5, AsReference = true)]
		public Assignment Assignment { get; set; }

		[ProtoMember(6, AsReference = true)]
		public Location FromLocation { get; set; }

		[ProtoMember(7, AsReference = true)]
		public Location ToLocation { get; set; }

		[ProtoMember(8)]
		public LookInfo LookInfo { get; set; }

		[ProtoMember(9)]
		public bool Vanilla { get; set; }
	}
}
