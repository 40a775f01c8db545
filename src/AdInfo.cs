using UnityEngine;

/// <summary>
/// The result of a rewarded video (AdsManager.OnVideoAddReward): the object that asked for it,
/// and whether it was watched to the end and so earns its reward.
/// </summary>
public class AdInfo
{
	public GameObject caller;
	public bool isReward;
}
