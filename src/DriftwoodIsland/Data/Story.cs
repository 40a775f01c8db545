using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A story waiting at a location (or told to people): Content is its script, Telling the part
	/// still to read (StoryReader saves the reading position there), Progress orders the stories.
	/// </summary>
	[ProtoContract]
	public class Story : Base
	{
		[ProtoMember(1, AsReference = true)]
		public Location Location { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<Person> People { get; set; }

		[ProtoMember(3)]
		public string Content { get; set; }

		[ProtoMember(4)]
		public string Telling { get; set; }

		[ProtoMember(5)]
		public float Progress { get; set; }
	}
}
