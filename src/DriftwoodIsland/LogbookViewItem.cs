namespace DriftwoodIsland
{
	public abstract partial class LogbookViewItem
	{
		/// <summary>
		/// Where an entry is in its show animation.
		/// </summary>
		public enum ItemState
		{
			HIDDEN,
			ANIMATING,
			DISPLAYED
		}
	}
}
