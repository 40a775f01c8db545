namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Reserved: one trip that ends and frees its people. Permanent: a labor station's standing
	/// assignment that restarts.
	/// </summary>
	public enum AssignmentType
	{
		Reserved,
		Permanent
	}
}
