using System.Collections.Generic;
using ProtoBuf;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A building of the camp: built up to its Amount by the people sent to it, for a cost in
	/// resources and parts; it owns a camp slot.
	/// </summary>
	[ProtoContract]
	public class Build : Location, IBindable
	{
		[ProtoMember(1)]
		public Tier Tier { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<ItemAmount> Parts { get; set; }

		/// <summary>
		/// The question toggle of the build's card, as the player left it.
		/// </summary>
		[ProtoMember(3)]
		public bool Question { get; set; }

		/// <summary>
		/// When set, the cost is rebuilt from these on unlock (LocationExtension.CreateDynamicCost).
		/// </summary>
		[ProtoMember(4, AsReference = true)]
		public List<ItemModifier> DynamicCost { get; set; }

		[ProtoMember(5)]
		public int SlotId { get; set; }

		/// <summary>
		/// Built to the end.
		/// </summary>
		public bool IsComplete()
		{
			return Amount != null && Amount.IsFull();
		}
	}
}
