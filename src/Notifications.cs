using System;
using DeviceNotifications;
using DriftwoodIsland.Data;

/// <summary>
/// The game's local notifications: while the game is paused, the player is told when each
/// running job (explore, build, forage, heal) ends.
/// </summary>
public static class Notifications
{
	public static void Init()
	{
		LocalNotificationCenter.RequestPermission();
	}

	/// <summary>
	/// Schedules one notification for the end of each running timed assignment.
	/// </summary>
	public static void RegisterNotifications()
	{
		if (!Collection.IsGameDataLoaded || Collection.GameData.Assignments == null) {
			return;
		}
		DateTime now = Hourglass.ProjectedNow;
		foreach (Assignment assignment in Collection.GameData.Assignments) {
			if (assignment.Type != AssignmentType.Reserved || assignment.State != AssignmentState.Active ||
			    assignment.End <= now || assignment.Location == null) {
				continue;
			}
			Location location = assignment.Location;
			string title = location.DescriptionInfo != null && !string.IsNullOrEmpty(location.DescriptionInfo.Title) ?
				location.DescriptionInfo.Title : location.Id;
			LocalNotificationCenter.Schedule(title, DateTime.Now + (assignment.End - now));
		}
	}

	public static void ClearAllNotifications()
	{
		LocalNotificationCenter.ClearDelivered();
	}

	public static void CancelAllLocalNotifications()
	{
		LocalNotificationCenter.CancelAll();
	}
}
