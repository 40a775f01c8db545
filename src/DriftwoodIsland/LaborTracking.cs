using System;
using System.Collections.Generic;
using ProtoBuf;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// LaborManager's record of offline labor (GameData.World.LaborTracking): the window since the
	/// last tick and the production that window earned, waiting to be collected.
	/// </summary>
	[ProtoContract]
	public class LaborTracking
	{
		[ProtoMember(1)]
		public DateTime Start { get; set; }

		[ProtoMember(2)]
		public DateTime End { get; set; }

		[ProtoMember(3)]
		public List<ItemModifier> Production { get; set; }
	}
}
