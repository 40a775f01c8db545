/*
 * Shows the daily reward popup. Show(day, current, next) fills the day label, the reward tier
 * title and the next tier's pack sprite, then scales the dialog in and instantiates the pack
 * prefab for the current tier. The caller sets the Reward delegate, which maps a tier to an
 * ItemModifier. OnCollectClick uses it once and starts Flow, which grants the item, flies icons to
 * its HUD target, opens the pack animation, saves, shows the amount and hides after about two
 * seconds. OnHideEnd destroys the pack and hides the amount, so the next Show starts clean.
 */
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardView : DialogView {
	public static DailyRewardView instance;

	private GameObject packGo;
	private Animator packAnim;

	private DailyRewardType _currentReward;
	private DailyRewardType _nextReward;

	/// <summary>
	/// Set from outside. OnCollectClick nulls it after one use, so later clicks do nothing until it
	/// is set again.
	/// </summary>
	public Func<DailyRewardType, ItemModifier> Reward;

	[SerializeField] RectTransform packContainer;
	[SerializeField] RectTransform rewardContainer;
	[SerializeField] TextMeshProUGUI _dayText;
	[SerializeField] TextMeshProUGUI _nextRewardText;
	[SerializeField] TextMeshProUGUI _rewardTypeText;
	[SerializeField] Image _nextRewardImage;
	[SerializeField] Sprite _bronzePack;
	[SerializeField] Sprite _silverPack;
	[SerializeField] Sprite _goldPack;
	[SerializeField] Image _romboid;
	[SerializeField] Image _rewardTextBack;
	[SerializeField] Image rewardIcon;
	[SerializeField] TextMeshProUGUI rewardAmountText;

	private IEnumerator flow;

	protected override void Awake() {
		base.Awake();

		instance = this;
	}

	public void Show(int day, DailyRewardType currentReward, DailyRewardType nextReward) {
		_currentReward = currentReward;
		_nextReward = nextReward;

		// The day is zero-based on input, e.g. day 0 is shown as 1.
		_dayText.text = string.Format("{0}: {1}", Localization.Get(665), day + 1);
		_nextRewardText.text = string.Format("{0}:", Localization.Get(666));

		// A tier value not listed here leaves the previous text in place; the same holds for the
		// sprite switch below.
		switch (_currentReward) {
			case DailyRewardType.Common:
				_rewardTypeText.text = Localization.Get(662).ToUpper();
				break;
			case DailyRewardType.Rare:
				_rewardTypeText.text = Localization.Get(663).ToUpper();
				break;
			case DailyRewardType.Epic:
				_rewardTypeText.text = Localization.Get(664).ToUpper();
				break;
		}

		switch (_nextReward) {
			case DailyRewardType.Common:
				_nextRewardImage.sprite = _bronzePack;
				break;
			case DailyRewardType.Rare:
				_nextRewardImage.sprite = _silverPack;
				break;
			case DailyRewardType.Epic:
				_nextRewardImage.sprite = _goldPack;
				break;
		}

		Show();
	}

	public override void Show() {
		OnShowStart();

		RectTransform trans = transform as RectTransform;

		trans.DOKill();

		trans.localScale = new Vector2(0.2f, 0.2f);
		trans.DOScale(Vector2.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);

		RemoveRewardStat();
		AddPack();
	}

	protected override void OnShowEnd() {
		base.OnShowEnd();
	}

	private void AddPack() {
		// Returning early keeps a repeated Show from stacking a second pack instance.
		if (packGo != null)
			return;

		string prefabName = null;
		switch (_currentReward) {
			case DailyRewardType.Common:
				prefabName = "daily_reward_common";
				break;
			case DailyRewardType.Rare:
				prefabName = "daily_reward_rare";
				break;
			case DailyRewardType.Epic:
				prefabName = "daily_reward_epic";
				break;
		}

		var prefab = Resources.Load<GameObject>(prefabName);
		packGo = Instantiate(prefab, packContainer);
		// The Animator may be absent; AnimatePack checks for null before using it.
		packAnim = packGo.GetComponentInChildren<Animator>();
		packGo.SetActive(true);
	}

	private void RemovePack() {
		if (packGo == null)
			return;

		Destroy(packGo);
		packGo = null;
		packAnim = null;
	}

	private void AnimatePack() {
		if (packAnim != null)
			packAnim.SetTrigger("Open");
	}

	private void AddRewardStat(ItemModifier mod) {
		rewardIcon.gameObject.SetActive(true);
		rewardAmountText.gameObject.SetActive(true);

		rewardIcon.sprite = Collection.GetIcon<string>(mod.Item.IconInfo.IconId);
		DisplayUtil.SetNativeSizeFromSprite(rewardIcon, rewardIcon.sprite);

		// The amount shown is the value from mod.Add(), the same value granted in Flow.
		rewardAmountText.text = DisplayUtil.ToString(mod.Add(), true, false);
	}

	private void RemoveRewardStat() {
		rewardIcon.gameObject.SetActive(false);
		rewardAmountText.gameObject.SetActive(false);
	}

	public override void Hide() {
		OnHideStart();

		RectTransform trans = transform as RectTransform;

		// Scales down to 0.2 with an InBack ease, and OnHideEnd runs when the tween completes.
		trans.DOScale(new Vector2(0.2f, 0.2f), 0.5f).SetDelay(0).SetEase(Ease.InBack).OnComplete(OnHideEnd);
	}

	protected override void OnHideEnd() {
		RemovePack();
		RemoveRewardStat();

		base.OnHideEnd();
	}

	public void OnCollectClick() {
		if (Reward == null)
			return;

		var mod = Reward(_currentReward);
		Reward = null;

		Log.log(this, mod.Item.Id);
		Log.log(this, mod.Current);

		// Any earlier reward sequence is stopped, so only one Flow runs at a time.
		if (flow != null) {
			StopCoroutine(flow);
			flow = null;
		}

		StartCoroutine(flow = Flow(mod));
	}

	private IEnumerator Flow(ItemModifier mod) {
		// The grant happens before any animation, so the save below already includes it.
		mod.Item.Change(mod.Add(), ResourceChangeType.Gain, "DailyReward", "DailyReward");

		// Essence icons fly to the people button; any other item is cast to Resource and flies to
		// its resource view icon, five icons each time.
		if (mod.Item.Id == "resource_essence") {
			AnimationSequence.AnimateIcon(mod.Item, packContainer, PeopleButton.instance.rectTransform, 5, 1f, 1f, true);
		} else {
			AnimationSequence.AnimateIcon(mod.Item, packContainer, Game.ResourcesView.GetView(mod.Item as Resource).icon.rectTransform, 5, 1f, 1f, true);
		}

		AnimatePack();

		Game.Instance.SaveAsync();

		// The amount appears 0.5 seconds in, and the dialog hides 1.5 seconds after that.
		yield return new WaitForSeconds(0.5f);

		AddRewardStat(mod);

		yield return new WaitForSeconds(1.5f);

		Hide();
	}
}
