using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The camp layout: a slot for each build, by slot id, and the slots of each build tier.
	/// </summary>
	[ProtoContract]
	public class Camp
	{
		[ProtoMember(1)]
		public string Id { get; set; }

		[ProtoMember(2)]
		public float TileWidth { get; set; }

		[ProtoMember(3)]
		public float TileHeight { get; set; }

		[ProtoMember(4)]
		public int NumOfHorizontalTiles { get; set; }

		[ProtoMember(5)]
		public int NumOfVerticalTiles { get; set; }

		[ProtoMember(6, AsReference = true)]
		public Dictionary<int, Slot> Slots { get; set; }

		/// <summary>
		/// Tier id to the slots of the builds of that tier, in layout order.
		/// </summary>
		public Dictionary<string, List<Slot>> Tiers { get; set; }

		public Camp()
		{
			Slots = new Dictionary<int, Slot>();
			Tiers = new Dictionary<string, List<Slot>>();
		}

		/// <summary>
		/// Tiers as saved: one (tier id, slot) pair per slot, the slot by reference, in list order.
		/// </summary>
		[ProtoMember(7)]
		private List<TierSlot> savedTiers;

		[ProtoBeforeSerialization]
		private void BeforeSerialize()
		{
			savedTiers = new List<TierSlot>();
			foreach (KeyValuePair<string, List<Slot>> pair in Tiers) {
				foreach (Slot slot in pair.Value) {
					savedTiers.Add(new TierSlot { TierId = pair.Key, Slot = slot });
				}
			}
		}

		[ProtoAfterSerialization]
		private void AfterSerialize()
		{
			savedTiers = null;
		}

		[ProtoAfterDeserialization]
		private void AfterDeserialize()
		{
			Tiers = new Dictionary<string, List<Slot>>();
			if (savedTiers != null) {
				foreach (TierSlot entry in savedTiers) {
					List<Slot> slots = null;
					if (!Tiers.TryGetValue(entry.TierId, out slots)) {
						slots = new List<Slot>();
						Tiers.Add(entry.TierId, slots);
					}
					slots.Add(entry.Slot);
				}
			}
			savedTiers = null;
		}

		[ProtoContract]
		private class TierSlot
		{
			[ProtoMember(1)]
			public string TierId { get; set; }

			[ProtoMember(2, AsReference = true)]
			public Slot Slot { get; set; }
		}
	}
}
