namespace OblaVan
{
	/// <summary>
	/// Whether a pending person move adds the person to a group, removes it, or is done.
	/// </summary>
	public enum PersonAnimationType
	{
		None,
		Add,
		Remove
	}
}
