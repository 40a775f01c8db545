/// <summary>
/// Phase of the hunt; None (the default) while the clock is not trusted.
/// </summary>
public enum HuntStateType
{
	None,
	Waiting,
	Active,
	Over,
	Offline
}
