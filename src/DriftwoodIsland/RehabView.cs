/*
 * Shows the rehab panel for survivors who are healing. A NavigatableGroup loads the "rehab" group
 * and filters it, and the indicator arrows page through it. Each page shows the current person,
 * their heal timer, and a heal-all rush priced as the sum over all visible rehabs. A rewarded ad
 * shortens every active heal. While the game is ready and not saving, a coroutine refreshes the
 * panel every second, and another coroutine turns the ad button on or off every five seconds.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class RehabView : GroupView<Rehab>
	{
		[SerializeField]
		protected RectTransform scrollTarget;

		[SerializeField]
		protected RectTransform openRehabButton;

		[SerializeField]
		protected CounterView counterView;

		[Header("Interaction")]
		[SerializeField]
		private TimeStatView timeStatView;

		[SerializeField]
		public RushStatView rushButton;

		[SerializeField]
		private Button watchAdButton;

		[SerializeField]
		private TextMeshProUGUI watchAdText;

		[SerializeField]
		private PeopleIndicator indicator;

		[SerializeField]
		[Header("Person")]
		private Image back;

		[SerializeField]
		private TextMeshProUGUI personName;

		[SerializeField]
		private RectTransform characterContainer;

		[SerializeField]
		private EnergyView energyView;

		[SerializeField]
		private SkillListView skillListView;

		private CharacterView characterView;

		/// <summary>
		/// Holds the rehabs that pass Filter and tracks which one is current. All heal-all actions
		/// apply to its visible models.
		/// </summary>
		private NavigatableGroup<Rehab> modelGroup = new NavigatableGroup<Rehab>();

		private IEnumerator _coroutine;

		private WaitForSeconds _waitForSeconds = new WaitForSeconds(1f);

		/// <summary>
		/// The group's own AfterUpdate, captured before it is replaced, so the replacement can call
		/// it.
		/// </summary>
		private Action defaultAfterUpdate;

		public RectTransform AnimationTarget => openRehabButton;

		public override void Init()
		{
			// The ad heal time is in seconds, so 7200 shows as "-2H".
			watchAdText.text = $"-{GlobalSettings.GetValue(GlobalSettings.Category.AD_HEAL_TIME) / 3600}H";
			// Init runs on every Load, so each listener is removed before it is added to avoid
			// duplicate handlers.
			watchAdButton.onClick.RemoveAllListeners();
			watchAdButton.onClick.AddListener(OnWatchClick);
			indicator.OnNavigateLeft.RemoveAllListeners();
			indicator.OnNavigateRight.RemoveAllListeners();
			indicator.OnNavigateLeft.AddListener((UnityAction)delegate
			{
				modelGroup.NavigateLeft();
			});
			indicator.OnNavigateRight.AddListener((UnityAction)delegate
			{
				modelGroup.NavigateRight();
			});
			rushButton.Init();
			rushButton.Rush = OnRush;
			rushButton.Calculate = OnCalculateRush;
			timeStatView.Init();
			modelGroup.OnSelected.RemoveListener(OnSelected);
			modelGroup.OnChange.RemoveListener(OnModelChange);
			modelGroup.OnSelected.AddListener(OnSelected);
			modelGroup.OnChange.AddListener(OnModelChange);
			modelGroup.Filter = Filter;
			modelGroup.Reload = () => Collection.GetGroup<Rehab>("rehab");
			// If Init runs a second time without this check, AfterUpdate would store itself as the
			// default and call itself forever.
			if (modelGroup.AfterUpdate != (Action)AfterUpdate)
			{
				defaultAfterUpdate = modelGroup.AfterUpdate;
			}
			modelGroup.AfterUpdate = AfterUpdate;
		}

		private void OnWatchClick()
		{
			AdsManager.instance.OnVideoAddReward.RemoveListener(OnWatchReward);
			AdsManager.instance.OnVideoAddReward.AddListener(OnWatchReward);
			AdsManager.instance.ShowVideo("Shop Screen - Survivors section", $"Reduce heal timer by {GlobalSettings.GetValue(GlobalSettings.Category.AD_HEAL_TIME) / 3600}h".ToString(), base.gameObject);
		}

		private void OnWatchReward(AdInfo adInfo)
		{
			Log.log(this, "on watch reward");
			// The listener is dropped after any reward event, but healing only happens when this
			// panel's object asked for the ad and the reward was granted.
			AdsManager.instance.OnVideoAddReward.RemoveListener(OnWatchReward);
			if (!((UnityEngine.Object)adInfo.caller != (UnityEngine.Object)base.gameObject) && adInfo.isReward)
			{
				HealAll();
			}
		}

		private void HealAll()
		{
			List<Rehab> visibleModels = modelGroup.VisibleModels;
			foreach (Rehab item in visibleModels)
			{
				if (item != null && item.Assignment != null && item.Assignment.State == AssignmentState.Active)
				{
					// Moves Start and End back by the ad heal time. The duration stays the same
					// and the heal finishes that much sooner.
					TimeSpan timeSpan = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.AD_HEAL_TIME));
					item.Assignment.Start = item.Assignment.Start.Subtract(timeSpan);
					item.Assignment.End = item.Assignment.End.Subtract(timeSpan);
				}
			}
			DriftwoodIsland.Game.RehabView.Refresh();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Stops the previous refresh loop before starting a new one, so re-enabling never runs
			// two loops at once.
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
				_coroutine = null;
			}
			StopCoroutine(CheckForAds());
			StartCoroutine(_coroutine = ScheduleRefresh());
			StartCoroutine(CheckForAds());
		}

		protected override void OnDisable()
		{
		}

		public override void Load()
		{
			Init();
			modelGroup.Load();
			Refresh();
		}

		private bool CheckWait()
		{
			return DriftwoodIsland.Game.IsReady && !DriftwoodIsland.Game.IsSaving;
		}

		/// <summary>
		/// Waits while the game is not ready or is saving, then refreshes once per second.
		/// </summary>
		private IEnumerator ScheduleRefresh()
		{
			while (true)
			{
				yield return new WaitUntil(CheckWait);
				Refresh();
				yield return _waitForSeconds;
			}
		}

		/// <summary>
		/// Besides selecting, this filter changes state. It rushes assignments that differ from
		/// Work's record and cancels assignments whose occupant is alive but not healing. Empty
		/// rehabs and rehabs with dead occupants stay in the list.
		/// </summary>
		private bool Filter(Rehab model)
		{
			if (model == null)
			{
				return false;
			}
			if (model.Assignment == null)
			{
				return false;
			}
			if (model.Assignment.People == null || model.Assignment.People.Count == 0)
			{
				return false;
			}
			if (Work.Find(model) != model.Assignment)
			{
				Work.Rush(model.Assignment);
				return false;
			}
			if (model.IsOccupied() && model.Assignment.People[0].IsHealing())
			{
				return true;
			}
			if (model.IsOccupied() && !model.Assignment.People[0].IsDead())
			{
				Work.Cancel(model.Assignment);
				return false;
			}
			return true;
		}

		private void OnModelChange(GroupChange<Rehab> change)
		{
			OnStateChanged();
		}

		private void OnSelected(Rehab model)
		{
			OnStateChanged();
		}

		private void AfterUpdate()
		{
			defaultAfterUpdate();
		}

		private void OnStateChanged()
		{
			Refresh();
		}

		private void OnRush(ItemModifier itemModifier)
		{
			if (modelGroup.CurrentModel == null)
			{
				return;
			}
			Rehab currentModel = modelGroup.CurrentModel;
			// Charges the summed gem cost as a Cost change, then rushes every visible rehab, not
			// only the one on screen.
			itemModifier.Item.Change(itemModifier.Add(), ResourceChangeType.Cost);
			List<Rehab> visibleModels = modelGroup.VisibleModels;
			foreach (Rehab item in visibleModels)
			{
				Work.Rush(item);
			}
			// Analytics gets the cost rounded down and, for GemsSpent, as an absolute value.
			int num = Mathf.FloorToInt(itemModifier.Add().current);
			AnalyticsManager.GemsSpent("rush", currentModel.Id, Mathf.Abs(num));
			AnalyticsManager.EconomyTransaction("Heal All Button", $"{num} {"resource_gem"}, + heal all survivors", num, "Heal All Button");
			rushButton.Refresh();
			Refresh();
		}

		private ItemModifier OnCalculateRush()
		{
			List<Rehab> visibleModels = modelGroup.VisibleModels;
			ItemModifier itemModifier = new ItemModifier();
			// Starts a gem total at 0 and adds each visible rehab's rush cost to it.
			itemModifier.Item = Collection.GetObject<Resource>("resource_gem");
			itemModifier.Current = 0f;
			foreach (Rehab item in visibleModels)
			{
				ItemModifier itemModifier2 = null;
				// Without a version override, or with Full or Promotional, the full rush cost
				// applies. Only Half uses the half-cost calculation.
				if (Collection.CookBook.VersionOverride == null)
				{
					itemModifier2 = ShopManager.instance.CalculateRushCost(item);
				}
				else
				{
					switch (Collection.CookBook.VersionOverride.RushType)
					{
					case RushType.Full:
						itemModifier2 = ShopManager.instance.CalculateRushCost(item);
						break;
					case RushType.Promotional:
						itemModifier2 = ShopManager.instance.CalculateRushCost(item);
						break;
					case RushType.Half:
						itemModifier2 = ShopManager.instance.CalculateHalfCost(item);
						break;
					}
				}
				itemModifier.Current += itemModifier2.Current;
			}
			return itemModifier;
		}

		private void Trace()
		{
			Log.log(this, "num of all rehabs: {0}", modelGroup.AllModels.Count);
			Log.log(this, "num of healing characters: {0}", modelGroup.Count);
			Log.log(this, "current: {0}", modelGroup.CurrentIndex);
		}

		public void Close()
		{
			base.gameObject.SetActive(value: false);
		}

		public void Open()
		{
			base.gameObject.SetActive(value: true);
			DriftwoodIsland.Game.ShopView.Refresh();
			Refresh();
		}

		public override void Refresh()
		{
			watchAdText.text = $"-{GlobalSettings.GetValue(GlobalSettings.Category.AD_HEAL_TIME) / 3600}H";
			// The visibility checks use the count from the previous load, because modelGroup.Load
			// runs only after them. A panel that has just emptied hides on the tick after the load
			// that emptied it.
			if (containerTransform.gameObject.activeSelf && modelGroup.Count == 0)
			{
				containerTransform.gameObject.SetActive(value: false);
				return;
			}
			if (!containerTransform.gameObject.activeSelf && modelGroup.Count > 0)
			{
				containerTransform.gameObject.SetActive(value: true);
			}
			modelGroup.Load();
			counterView.UpdateCount(base.gameObject, modelGroup.Count);
			// Keeps the scroll target first among its siblings on every refresh.
			scrollTarget.SetAsFirstSibling();
			rushButton.Refresh();
			rushButton.Show();
			indicator.Set(modelGroup.CurrentIndex, modelGroup.Count);
			Rehab currentModel = modelGroup.CurrentModel;
			if (currentModel == null)
			{
				return;
			}
			Person person = currentModel.Assignment.People[0];
			if (person != null && containerTransform.gameObject.activeInHierarchy)
			{
				if (characterView == null)
				{
					// Created only when there is a person to show and the container is active in
					// the hierarchy. It is anchored at the bottom center of its container.
					characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<CharacterView>();
					characterView.transform.localScale = Vector2.one;
					RectTransform rectTransform = characterView.transform as RectTransform;
					RectTransform rectTransform2 = rectTransform;
					Vector2 anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 0f);
					rectTransform2.anchorMin = anchorMin;
					rectTransform.anchoredPosition = Vector2.zero;
					characterView.Init();
				}
				// A title or description id above 0 is looked up in localization; otherwise the
				// raw text is used.
				string title = (person.DescriptionInfo.TitleId > 0) ? Localization.Get(person.DescriptionInfo.TitleId) : person.DescriptionInfo.Title;
				string description = (person.DescriptionInfo.DescriptionId > 0) ? Localization.Get(person.DescriptionInfo.DescriptionId) : person.DescriptionInfo.Description;
				personName.text = $"{title}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{description}</color></size></font>";
				energyView.Energy = person.Energy;
				skillListView.Person = person;
				if (characterView != null)
				{
					characterView.Person = person;
				}
			}
			else if (characterView != null)
			{
				PoolManager.Pools["views"].Despawn(characterView.transform);
				characterView.Clear();
				characterView = null;
			}
			timeStatView.SetTime(currentModel.ProjectedCountdown(), currentModel.ProjectedDuration(), false);
		}

		public override void Clear()
		{
			base.Clear();
		}

		public void PlaySoundComplete()
		{
			AudioController.Play("heal");
		}

		private IEnumerator CheckForAds()
		{
			WaitForSeconds wait = new WaitForSeconds(5f);
			while (true)
			{
				// The button is usable only while an AdsManager exists and reports a video
				// available, checked every five seconds.
				bool canUseAds = (UnityEngine.Object)AdsManager.instance != (UnityEngine.Object)null && AdsManager.instance.IsVideoAvailable;
				watchAdButton.interactable = canUseAds;
				yield return wait;
			}
		}
	}
}
