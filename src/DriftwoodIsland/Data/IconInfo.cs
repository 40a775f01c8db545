using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Icon names of an object: its own icon and the icon of its group.
	/// </summary>
	[ProtoContract]
	public class IconInfo
	{
		[ProtoMember(1)]
		public string IconId { get; set; }

		[ProtoMember(2)]
		public string GroupIconId { get; set; }
	}
}
