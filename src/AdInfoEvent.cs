using UnityEngine.Events;

/// <summary>
/// A rewarded video ended (AdsManager.OnVideoAddReward).
/// </summary>
public class AdInfoEvent : UnityEvent<AdInfo>
{
}
