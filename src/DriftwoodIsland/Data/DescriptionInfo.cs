using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Texts of an object; a positive *Id is a localization id that Factory.Localize turns into
	/// the text.
	/// </summary>
	[ProtoContract]
	public class DescriptionInfo
	{
		[ProtoMember(1)]
		public string Title { get; set; }

		[ProtoMember(2)]
		public string Subtitle { get; set; }

		[ProtoMember(3)]
		public string Description { get; set; }

		[ProtoMember(4)]
		public int TitleId { get; set; }

		[ProtoMember(5)]
		public int SubtitleId { get; set; }

		[ProtoMember(6)]
		public int DescriptionId { get; set; }
	}
}
