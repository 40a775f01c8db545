// Stand-in for UniAndroidPermission (Android runtime permissions): every request is granted.
using System;
using System.Collections.Generic;

public enum AndroidPermission
{
	READ_EXTERNAL_STORAGE,
	WRITE_EXTERNAL_STORAGE,
}

public static class UniAndroidPermission
{
	static readonly HashSet<AndroidPermission> granted = new HashSet<AndroidPermission>();

	public static bool CanRequestPermission()
	{
		return true;
	}

	public static bool IsPermitted(AndroidPermission permission)
	{
		return granted.Contains(permission);
	}

	/// <summary>
	/// Grants the permission and calls onAllow (the name keeps the plugin's spelling). Both storage
	/// permissions are one group on Android, so granting one grants the other.
	/// </summary>
	public static void RequestPremission(AndroidPermission permission, Action onAllow, Action onDeny)
	{
		granted.Add(AndroidPermission.READ_EXTERNAL_STORAGE);
		granted.Add(AndroidPermission.WRITE_EXTERNAL_STORAGE);
		if (onAllow != null) {
			onAllow();
		}
	}
}
