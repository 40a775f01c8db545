// Stand-in for the rewarded-video ad network behind AdsManager: a video is always ready and is always watched to the end.
using System;

namespace Ads
{
	public static class RewardedVideo
	{
		public static bool IsAvailable(string placement)
		{
			return true;
		}

		/// <summary>
		/// Shows a video; onClosed gets whether it was watched to the end (always true here).
		/// </summary>
		public static void Show(string placement, Action<bool> onClosed)
		{
			if (onClosed != null)
				onClosed(true);
		}
	}
}
