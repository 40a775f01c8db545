using System;
using System.Globalization;
using System.Net.NetworkInformation;
using UnityEngine.Events;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The game's trusted clock. ProjectedNow is the machine's UTC clock moved by the difference
	/// to the server's time (learned in EnforceServerTime) and by the skipped time (Offset).
	/// Until a check has happened (IsChecked) the game neither starts its work nor saves; while
	/// the time did not come from the server (IsEnforced false) timed events stay off.
	/// </summary>
	public static class Hourglass
	{
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Server time minus machine time at the last check.
		/// </summary>
		private static TimeSpan serverDifference = TimeSpan.Zero;
		private static bool isEnforced;
		private static bool isChecked;
		private static bool wasReachable = NetworkInterface.GetIsNetworkAvailable();
		private static DateTime nextReachabilityCheck = DateTime.MinValue;

		/// <summary>
		/// Fired after each EnforceServerTime, once the clock is known.
		/// </summary>
		public static UnityEvent onHourglassCheck = new UnityEvent();

		/// <summary>
		/// Fired by Tick when the network comes or goes, so the server time is checked again.
		/// </summary>
		public static UnityEvent onInternetReachabiliyChange = new UnityEvent();

		/// <summary>
		/// When the game was started (saved as GameData.World.GameStart).
		/// </summary>
		public static DateTime Start { get; set; }

		/// <summary>
		/// Time skipped on top of the clock (AddOffset; saved as GameData.World.TimeOffset).
		/// </summary>
		public static TimeSpan Offset { get; set; }

		/// <summary>
		/// The total time skipped so far.
		/// </summary>
		public static TimeSpan Duration
		{
			get { return Offset; }
		}

		public static DateTime ProjectedNow
		{
			get { return DateTime.UtcNow + serverDifference + Offset; }
		}

		/// <summary>
		/// True when the last check took the time from the server; false when the machine's
		/// clock had to be used.
		/// </summary>
		public static bool IsEnforced
		{
			get { return isEnforced; }
		}

		/// <summary>
		/// True once a time check has happened and until Invalidate.
		/// </summary>
		public static bool IsChecked
		{
			get { return isChecked; }
		}

		/// <summary>
		/// The server's time can be asked for only while the network is reachable.
		/// </summary>
		public static bool CanCheck
		{
			get { return NetworkInterface.GetIsNetworkAvailable(); }
		}

		/// <summary>
		/// Takes the clock from time: the server's time when serverTime is true, else the
		/// machine's (callers pass DateTime.UtcNow). A time of unspecified kind is taken as UTC.
		/// Marks the clock as checked.
		/// </summary>
		public static void EnforceServerTime(bool serverTime, DateTime time)
		{
			DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
			serverDifference = utc - DateTime.UtcNow;
			isEnforced = serverTime;
			isChecked = true;
			onHourglassCheck.Invoke();
		}

		/// <summary>
		/// Forgets the check, so the game waits for the next one.
		/// </summary>
		public static void Invalidate()
		{
			isChecked = false;
		}

		public static void AddOffset(TimeSpan offset)
		{
			Offset = Offset + offset;
		}

		/// <summary>
		/// Called every frame; about once a second it looks whether the network came or went and
		/// then fires onInternetReachabiliyChange.
		/// </summary>
		public static void Tick()
		{
			DateTime now = DateTime.UtcNow;
			if (now < nextReachabilityCheck)
			{
				return;
			}
			nextReachabilityCheck = now.AddSeconds(1);

			bool reachable = NetworkInterface.GetIsNetworkAvailable();
			if (reachable != wasReachable)
			{
				wasReachable = reachable;
				onInternetReachabiliyChange.Invoke();
			}
		}

		/// <summary>
		/// Round-trip text form of a time (ISO 8601 with its kind), as kept in JSON and prefs.
		/// </summary>
		public static string DateTimeToString(DateTime dateTime)
		{
			return dateTime.ToString("o", CultureInfo.InvariantCulture);
		}

		public static DateTime DateTimeFromString(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		/// <summary>
		/// Seconds since 1970-01-01 UTC; the time is taken as UTC.
		/// </summary>
		public static double ConvertToUnixTimestamp(DateTime dateTime)
		{
			return (dateTime - UnixEpoch).TotalSeconds;
		}

		public static DateTime ConvertFromUnixTimestamp(double timestamp)
		{
			return UnixEpoch.AddSeconds(timestamp);
		}
	}
}
