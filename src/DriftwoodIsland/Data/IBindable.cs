namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An object that owns a slot of the camp or the map (Build, Explore); SlotId is its index in
	/// the slot table of its kind (see SlotExtension).
	/// </summary>
	public interface IBindable
	{
		int SlotId { get; set; }
	}
}
