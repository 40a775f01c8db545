namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Something that can be locked through its own Lock state (Base implements it).
	/// </summary>
	public interface ILockable
	{
		void Lock();
	}
}
