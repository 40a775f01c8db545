/// <summary>
/// Localization keys of texts that several views share (passed to Localization.Get).
/// </summary>
public static class AvailableStrings
{
	public const int SEASONAL_QUEST_ACTIVE = 4001;
	public const int SEASONAL_QUEST_NOT_ACTIVE = 4002;
}
