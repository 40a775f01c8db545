/*
 * Keeps a person's sprite names as protobuf fields, with separate arm sprites for the equipped and
 * unequipped cases.
 */
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Sprite names that draw a person (CharacterView).
	/// </summary>
	[ProtoContract]
	public class LookInfo
	{
		/// <summary>
		/// Saved data identifies these values by field number rather than by name, so renumbering
		/// them breaks loading of existing saves.
		/// </summary>
		[ProtoMember(1)]
		public string BodyIconId { get; set; }

		[ProtoMember(2)]
		public string HeadIconId { get; set; }

		[ProtoMember(3)]
		public string HairIconId { get; set; }

		[ProtoMember(4)]
		public string ArmEquipedIconId { get; set; }

		[ProtoMember(5)]
		public string ArmNotEquipedIconId { get; set; }
	}
}
