using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Changes a person's energy.
	/// </summary>
	[ProtoContract]
	public class EnergyModifier : Modifier
	{
	}
}
