using System.Collections.Generic;
using ProtoBuf;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A place people can be sent to: it has a cost to pay, an assignment while people work there
	/// and the stories waiting at it. Work, LocationExtension and DurationExtension hold its logic.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(Build))]
	[ProtoInclude(101, typeof(Explore))]
	[ProtoInclude(102, typeof(Forage))]
	[ProtoInclude(103, typeof(Labor))]
	[ProtoInclude(104, typeof(Rehab))]
	public class Location : Base
	{
		[ProtoMember(1, AsReference = true)]
		public Assignment Assignment { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<ItemAmount> Cost { get; set; }

		[ProtoMember(3, AsReference = true)]
		public List<Story> Stories { get; set; }

		/// <summary>
		/// Stops the work going on here (a reserved assignment is removed, a permanent one
		/// restarts).
		/// </summary>
		public void Cancel()
		{
			Work.Cancel(this);
		}
	}
}
