using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Version, revision and tag of a cookbook (the attributes of its content element); saved
	/// alone as version.pb and inside GameData as the content version the save was made with.
	/// </summary>
	[ProtoContract]
	public class CookBookVersion
	{
		[ProtoMember(1)]
		public int Version { get; set; }

		[ProtoMember(2)]
		public int Revision { get; set; }

		[ProtoMember(3)]
		public string Tag { get; set; }
	}
}
