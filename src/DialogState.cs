/// <summary>
/// Where a DialogView is between closed and opened.
/// </summary>
public enum DialogState
{
	CLOSED,
	OPENING,
	OPENED,
	CLOSING
}
