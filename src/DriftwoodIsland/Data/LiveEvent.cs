using System;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Saved state of one live event (GameData.LiveEvents, keyed by Name): its window from the
	/// server settings, its last state and which of its stories were shown.
	/// </summary>
	[ProtoContract]
	public class LiveEvent
	{
		[ProtoMember(1)]
		public string Name { get; set; }

		[ProtoMember(2)]
		public LiveEventState State { get; set; }

		[ProtoMember(3)]
		public DateTime Start { get; set; }

		[ProtoMember(4)]
		public DateTime End { get; set; }

		[ProtoMember(5)]
		public bool SeenIntroStory { get; set; }

		[ProtoMember(6)]
		public bool SeenOutroStory { get; set; }
	}
}
