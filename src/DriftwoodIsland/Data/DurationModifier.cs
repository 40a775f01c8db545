using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Changes a duration (PercentMax scales it).
	/// </summary>
	[ProtoContract]
	public class DurationModifier : Modifier
	{
	}
}
