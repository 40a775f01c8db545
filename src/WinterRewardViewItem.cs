/*
 * One reward row. Init fills the title and subtitle from localization ids and styles the row by
 * the reward's state. Locked rewards get text tinted with shadowColor and a shadowed icon with no
 * check. Unlocked rewards show normal colors and a location snapshot in the map icon, plus a check
 * and border when completed.
 */
using DriftwoodIsland.Data;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WinterRewardViewItem : UIBehaviour {
    [SerializeField] private Sprite borderLocked;
    [SerializeField] private Sprite borderCompleted;
    [SerializeField] private Image mapIconBorder;
    [SerializeField] private RawImage mapIcon;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI subtitle;
    [SerializeField] private Image rewardIcon;
    [SerializeField] private Image rewardCheck;
    [SerializeField] private Material shadowMaterial;
    [SerializeField] private Color shadowColor;

    public void Init(WinterReward reward) {
        string titleText = Localization.Get(reward.titleId);
        string subtitleText = Localization.Get(reward.subtitleId);
        if (!reward.unlocked) {
            // Wraps the text in a rich-text color tag built from the RGBA hex of shadowColor.
            title.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(shadowColor) + ">" + titleText + "</color>";
            subtitle.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(shadowColor) + ">" + subtitleText + "</color>";
            rewardIcon.material = shadowMaterial;
            rewardIcon.color = shadowColor;
            rewardCheck.gameObject.SetActive(false);
            mapIconBorder.overrideSprite = borderLocked;
        } else {
            title.text = titleText;
            subtitle.text = subtitleText;
            rewardIcon.material = null;
            rewardIcon.color = Color.white;
            DriftwoodIsland.Game.ExploreView.SnapshotThumb(reward.locationId, mapIcon);
            rewardCheck.gameObject.SetActive(reward.completed);
            mapIconBorder.overrideSprite = reward.completed ? borderCompleted : null;
        }
        // An empty translation hides its text object instead of showing a blank line.
        title.gameObject.SetActive(!string.IsNullOrEmpty(titleText));
        subtitle.gameObject.SetActive(!string.IsNullOrEmpty(subtitleText));
        rewardIcon.overrideSprite = Collection.GetIcon<string>(reward.rewardIcon);
        rewardIcon.SetNativeSize();
    }

    /// <summary>
    /// Empty; WinterRewardView calls it before returning the item to the pool.
    /// </summary>
    public void Destroy() {
    }
}
