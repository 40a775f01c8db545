namespace DriftwoodIsland.Data
{
	/// <summary>
	/// A delta (or a snapshot) of an amount's min, current and max. A value: passing it on copies
	/// it, so the stat animations can keep a previous and a next one apart.
	/// </summary>
	public struct Change
	{
		public float current;
		public float min;
		public float max;

		/// <summary>
		/// The opposite change, which takes this one back.
		/// </summary>
		public Change Inverse
		{
			get
			{
				return new Change { current = -current, min = -min, max = -max };
			}
		}
	}
}
