namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Phase of a live event: WAITING before its start, ACTIVE between start and end, ENDED after
	/// the end, NONE when the clock is not trusted or the event does not apply. The settings
	/// parse it by name, ignoring case.
	/// </summary>
	public enum LiveEventState
	{
		NONE,
		WAITING,
		ACTIVE,
		ENDED
	}
}
