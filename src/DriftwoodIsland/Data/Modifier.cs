using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A change to an amount (Min, Max and Current are deltas, so Current is not clamped and may be
	/// negative). TargetCurrent/TargetMax name a computed value ("percentCurrent", "percentMax")
	/// that replaces Current/Max from PercentCurrent/PercentMax of the target's stock.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(ItemModifier))]
	[ProtoInclude(101, typeof(SkillModifier))]
	[ProtoInclude(102, typeof(EnergyModifier))]
	[ProtoInclude(103, typeof(HealthModifier))]
	[ProtoInclude(104, typeof(DurationModifier))]
	[ProtoInclude(105, typeof(ItemAmountModifier))]
	public class Modifier : Amount
	{
		[ProtoMember(1)]
		public float PercentCurrent { get; set; }

		[ProtoMember(2)]
		public float PercentMax { get; set; }

		[ProtoMember(3)]
		public string TargetCurrent { get; set; }

		[ProtoMember(4)]
		public string TargetMax { get; set; }

		public override float Current
		{
			get { return RawCurrent; }
			set { RawCurrent = value; }
		}
	}
}
