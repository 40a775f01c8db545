using System.Collections.Generic;
using ProtoBuf;

namespace Localizations
{
	/// <summary>
	/// One language file: every text by its id, and the data version and revision of the texts.
	/// Stored as protobuf (field 1 Entries, 2 DataVersion, 3 Revision), compressed with CLZF2.
	/// </summary>
	[ProtoContract]
	public class LocalizationData
	{
		[ProtoMember(1)]
		public Dictionary<int, string> Entries { get; set; }

		[ProtoMember(2)]
		public string DataVersion { get; set; }

		[ProtoMember(3)]
		public int Revision { get; set; }
	}
}
