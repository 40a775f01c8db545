/// <summary>
/// What a hunt reward gives (HuntRewardItem.Type, the type attribute in hunt stories).
/// </summary>
public enum HuntRewardType
{
	Pearl,
	Potion,
	Part,
	Essence,
	Resource,
	Gem
}
