using UnityEngine;

/// <summary>
/// The game's rewarded videos over the ad network: whether one can be shown, and showing one
/// for a caller. When the video closes, OnVideoAddReward tells every listener who asked for it
/// and whether it was watched to the end; listeners check that the caller is theirs.
/// </summary>
public class AdsManager : MonoBehaviour
{
	public static AdsManager instance;

	private const string PLACEMENT = "rewarded_video";

	public AdInfoEvent OnVideoAddReward = new AdInfoEvent();

	public bool IsVideoAvailable {
		get { return Ads.RewardedVideo.IsAvailable(PLACEMENT); }
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Shows a video; screen and reason say where and why, for the log.
	/// </summary>
	public void ShowVideo(string screen, string reason, GameObject caller)
	{
		if (!IsVideoAvailable) {
			return;
		}
		Debug.Log("Ads: video on " + screen + " for " + reason);
		Ads.RewardedVideo.Show(PLACEMENT, completed => {
			OnVideoAddReward.Invoke(new AdInfo { caller = caller, isReward = completed });
		});
	}
}
