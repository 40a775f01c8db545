using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A value between Min and Max (stock, progress, energy, skill, cost). RawCurrent is the stored
	/// value; Current reads it clamped to Min..Max (an unlimited amount is not clamped, an overflow amount
	/// not at Max). Overflow and Underflow let BaseExtension.Change store a raw value beyond Max or below
	/// Min: a skill overflows, so a tool's bonus counts above the skill's maximum. Sequence counts
	/// the changes. An explore shares its amount with its discover, so it is stored by reference.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(ItemAmount))]
	[ProtoInclude(101, typeof(Energy))]
	[ProtoInclude(102, typeof(Skill))]
	[ProtoInclude(103, typeof(Modifier))]
	public class Amount
	{
		[ProtoMember(1)]
		public float RawCurrent { get; set; }

		[ProtoMember(2)]
		public float Min { get; set; }

		[ProtoMember(3)]
		public float Max { get; set; }

		[ProtoMember(4)]
		public bool Unlimited { get; set; }

		[ProtoMember(5)]
		public bool Overflow { get; set; }

		[ProtoMember(6)]
		public bool Underflow { get; set; }

		[ProtoMember(7)]
		public int Sequence { get; set; }

		public virtual float Current
		{
			get
			{
				if (Unlimited)
				{
					return RawCurrent;
				}
				float current = RawCurrent > Max && !Overflow ? Max : RawCurrent;
				return current < Min ? Min : current;
			}
			set { RawCurrent = value; }
		}

		/// <summary>
		/// The change that the modifier brings to this amount (apply it with Change).
		/// </summary>
		public Change Add(Modifier modifier)
		{
			return DriftwoodIsland.Logic.BaseExtension.Add(modifier);
		}

		/// <summary>
		/// The change that takes the modifier back off this amount.
		/// </summary>
		public Change Remove(Modifier modifier)
		{
			return DriftwoodIsland.Logic.BaseExtension.Remove(modifier);
		}
	}
}
