// Stand-in for Fabric.Crashlytics: crash-report calls go to Debug.Log.
using UnityEngine;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void Log(string message)
		{
			Debug.Log("[Crashlytics] " + message);
		}

		public static void SetUserIdentifier(string identifier)
		{
			Debug.Log("[Crashlytics] user " + identifier);
		}

		/// <summary>
		/// Only logs a warning here, while the real call sends a non-fatal report to Crashlytics.
		/// </summary>
		public static void RecordCustomException(string name, string reason, string stackTrace)
		{
			Debug.LogWarning("[Crashlytics] " + name + ": " + reason + "\n" + stackTrace);
		}
	}
}
