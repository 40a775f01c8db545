using ProtoBuf;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A work station staffed permanently. A production labor makes ItemModifier.Item at a rate of
	/// BaseFactor plus SkillFactor per worker's workmanship (LocationExtension.Calculate).
	/// </summary>
	[ProtoContract]
	public class Labor : Location
	{
		[ProtoMember(1)]
		public LaborType Type { get; set; }

		[ProtoMember(2)]
		public int Level { get; set; }

		/// <summary>
		/// How many people can work here at once (unless Unlimited).
		/// </summary>
		[ProtoMember(3)]
		public int Limit { get; set; }

		/// <summary>
		/// How many worker slots the station shows.
		/// </summary>
		[ProtoMember(4)]
		public int Slots { get; set; }

		[ProtoMember(5)]
		public float BaseFactor { get; set; }

		[ProtoMember(6)]
		public float SkillFactor { get; set; }

		[ProtoMember(7)]
		public bool Unlimited { get; set; }

		[ProtoMember(8, AsReference = true)]
		public ItemModifier ItemModifier { get; set; }

		/// <summary>
		/// Gives the station its standing (permanent) assignment, if it has none.
		/// </summary>
		public void AddPermanent()
		{
			Work.AddPermanent(this);
		}

		/// <summary>
		/// Takes the standing assignment away.
		/// </summary>
		public void RemovePermanent()
		{
			Work.RemovePermanent(this);
		}

		/// <summary>
		/// Takes a worker off the station.
		/// </summary>
		public void Remove(Person person)
		{
			Work.Remove(this, person);
		}
	}
}
