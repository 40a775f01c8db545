namespace DriftwoodIsland
{
	/// <summary>
	/// The kind of a labor station (Data.Labor.Type, the cookbook's type attribute). Forest is the
	/// plain timed production labor (LaborView, birds excluded), BirdCage takes birds only
	/// (BirdCageView), Mechanism takes people who are neither mechs nor birds (MechAssemblyView).
	/// </summary>
	public enum LaborType
	{
		Forest,
		BirdCage,
		Mechanism
	}
}
