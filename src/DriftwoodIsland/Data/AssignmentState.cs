namespace DriftwoodIsland.Data
{
	/// <summary>
	/// State of an assignment (see Work): waiting for people, filled and waiting to be sent, or
	/// running (its timer counts from Start to End).
	/// </summary>
	public enum AssignmentState
	{
		InactiveNotEnoughPeople,
		InactiveNotEnoughMeterial,
		Active
	}
}
