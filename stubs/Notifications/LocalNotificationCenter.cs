// Stand-in for the device's local notifications: records what is scheduled and logs it; nothing is shown and nothing is delivered.
using System;
using System.Collections.Generic;

namespace DeviceNotifications
{
	public class LocalNotification
	{
		public string text;
		public DateTime fireTime;
	}

	public static class LocalNotificationCenter
	{
		public static bool PermissionRequested { get; private set; }

		public static readonly List<LocalNotification> Scheduled = new List<LocalNotification>();

		public static void RequestPermission()
		{
			PermissionRequested = true;
		}

		public static void Schedule(string text, DateTime fireTime)
		{
			Scheduled.Add(new LocalNotification { text = text, fireTime = fireTime });
			UnityEngine.Debug.Log("Notification scheduled for " + fireTime.ToString("u") + ": " + text);
		}

		public static void CancelAll()
		{
			Scheduled.Clear();
		}

		// Clears the notifications already delivered; none ever are here.
		public static void ClearDelivered()
		{
		}
	}
}
