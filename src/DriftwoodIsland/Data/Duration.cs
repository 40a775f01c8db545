using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A length of time in days, hours, minutes and seconds (DurationExtension.Countdown turns it
	/// into a TimeSpan). An explore shares it with its discover, so it is stored by reference.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Duration
	{
		[ProtoMember(1)]
		public int Days { get; set; }

		[ProtoMember(2)]
		public int Hours { get; set; }

		[ProtoMember(3)]
		public int Minutes { get; set; }

		[ProtoMember(4)]
		public int Seconds { get; set; }
	}
}
