using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Changes a person's health.
	/// </summary>
	[ProtoContract]
	public class HealthModifier : Modifier
	{
	}
}
