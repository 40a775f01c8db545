namespace DriftwoodIsland
{
	/// <summary>
	/// The frame rate Game asks for: low while idle, high while the player interacts.
	/// </summary>
	public enum TargetFPS
	{
		LOW,
		HIGH
	}
}
