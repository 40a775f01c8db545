using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// What a person wears: a tool and a hat, and whether each can be equipped at all.
	/// </summary>
	[ProtoContract]
	public class Equipment
	{
		[ProtoMember(1, AsReference = true)]
		public Tool Tool { get; set; }

		[ProtoMember(2, AsReference = true)]
		public Hat Hat { get; set; }

		[ProtoMember(3)]
		public bool CanEquipTool { get; set; }

		[ProtoMember(4)]
		public bool CanEquipHat { get; set; }
	}
}
