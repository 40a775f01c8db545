/// <summary>
/// The game events that achievements count (AchievementManager.TriggerEvent). Not the
/// UnityEngine.EventSystems component of the same name.
/// </summary>
public enum EventTrigger
{
	COMPLETE_EXPLORE,
	COMPLETE_BUILD,
	PERFORM_TASK,
	FIND_PART,
	HAVE_FRIEND,
	BUILD_TOOL,
	HEAL,
	CONSUME_PEARL,
	UPGRADE,
	HUNT,
	COLLECT,
	FIGHT_WIN
}
