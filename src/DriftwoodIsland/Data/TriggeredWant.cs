using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A want whose check passed, with the check's result; Gain keeps the last one. A value, so the
	/// last one is there (progress 0) before any want fired.
	/// </summary>
	public struct TriggeredWant
	{
		public Want want;
		public CheckInfo checkInfo;
	}
}
