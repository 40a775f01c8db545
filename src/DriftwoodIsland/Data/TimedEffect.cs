using System;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An effect window followed by a cooldown window (bottle, time machine); BaseExtension
	/// answers IsActive, IsReady and IsCooldown from these times.
	/// </summary>
	[ProtoContract]
	public class TimedEffect
	{
		[ProtoMember(1)]
		public DateTime EffectStart { get; set; }

		[ProtoMember(2)]
		public DateTime EffectEnd { get; set; }

		[ProtoMember(3)]
		public DateTime CooldownStart { get; set; }

		[ProtoMember(4)]
		public DateTime CooldownEnd { get; set; }
	}
}
