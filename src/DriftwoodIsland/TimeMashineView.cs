/*
 * Drives the steam-engine widget from the shared GameData.World.TimeMashineEffect, polled in
 * Update. While the effect is active or cooling down, timeStatView shows a countdown; while ready,
 * the countdown is hidden and a bubble animation loops. Active and Ready mirror their values into
 * Animator bools. OnClick opens a popup only when ready. Begin creates a new effect whose cooldown
 * follows its active span, with both lengths read in Start.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using UnityEngine;
using OblaVan;

namespace DriftwoodIsland
{
	using static DriftwoodIsland.Data.Collection;
	public class TimeMashineView : BasicView
	{
		[SerializeField]
		private Animator anim;
		[SerializeField]
		private TimeStatView timeStatView;
		[SerializeField]
		private RectTransform bubble;

		int activeHash;
		int readyHash;
		bool active;
		bool ready;

		TimeSpan activeDuration;
		TimeSpan cooldownDuration;

		Sequence bubbleAnim;

		protected override void Awake()
		{
			if(!Game.IsReady)
			{
				gameObject.SetActive(false);
			}
		}

		protected override void Start()
		{
			bubble.localScale = Vector3.zero;
			bubbleAnim = DOTween.Sequence();
			// The bubble loop waits 5 s, grows over 1.3 s, holds for 4 s, shrinks over 0.4 s, and
			// repeats without end.
			bubbleAnim.AppendInterval(5);
			bubbleAnim.Append(bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
			bubbleAnim.AppendInterval(4);
			bubbleAnim.Append(bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
			bubbleAnim.SetLoops(-1);

			activeHash = Animator.StringToHash("active");
			readyHash = Animator.StringToHash("ready");

			activeDuration = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.STEAM_ENGINE_DURATION));
			cooldownDuration = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.STEAM_ENGINE_COOLDOWN));

			// Reassigning the flags pushes their current values into the Animator now that the
			// hashes exist.
			Active = active;
			Ready = ready;
		}

		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active = value;
				anim.SetBool(activeHash, active);
			}
		}

		public bool Ready
		{
			get
			{
				return ready;
			}

			set
			{
				ready = value;
				anim.SetBool(readyHash, ready);
			}
		}

		private void Update()
		{
			if(!Game.IsReady)
			{
				return;
			}

			if(GameData.World.TimeMashineEffect != null)
			{
				if(GameData.World.TimeMashineEffect.IsReady() && !Ready)
				{
					Ready = true;
				}
				else if(GameData.World.TimeMashineEffect.IsCooldown() && !Ready)
				{
					Ready = false;
					timeStatView.SetTime(GameData.World.TimeMashineEffect.CooldownEnd - Hourglass.ProjectedNow, cooldownDuration, GameData.World.TimeMashineEffect.IsActive());
				}

				// When the effect ends while Active is still set, both flags drop, so the next
				// cooldown frame shows the countdown.
				if(!GameData.World.TimeMashineEffect.IsActive() && Active)
				{
					Active = false;
					Ready = false;
				}
				else if(GameData.World.TimeMashineEffect.IsActive())
				{
					// Each active frame refreshes the countdown to EffectEnd against the full
					// active duration.
					timeStatView.SetTime(GameData.World.TimeMashineEffect.EffectEnd - Hourglass.ProjectedNow, activeDuration, GameData.World.TimeMashineEffect.IsActive());
					Active = true;
					Ready = false;
				}
			}
			else
			{
				// A missing effect counts as ready.
				Ready = true;
			}

			if(Ready)
			{
				// While ready, the countdown is reset to a full active duration and hidden, and
				// the bubble is shown with its loop played once it becomes visible.
				timeStatView.SetTime(activeDuration, activeDuration, GameData.World.TimeMashineEffect.IsActive());
				// enable anim stuff
				if(timeStatView.gameObject.activeSelf)
				{
					timeStatView.gameObject.SetActive(false);
				}
				if(!bubble.gameObject.activeSelf)
				{
					bubble.gameObject.SetActive(true);
					bubbleAnim.Play();
				}
			}
			else
			{
				// disable anim stuff
				if(bubble.gameObject.activeSelf)
				{
					bubble.gameObject.SetActive(false);
					// Rewind(true) returns the bubble loop to its start, so it begins with the 5 s
					// wait next time.
					bubbleAnim.Rewind(true);
				}
				if(!timeStatView.gameObject.activeSelf)
				{
					timeStatView.gameObject.SetActive(true);
				}


			}
		}

		public void Begin()
		{
			Active = true;
			Ready = false;

			GameData.World.TimeMashineEffect = new TimedEffect();
			GameData.World.TimeMashineEffect.EffectStart = Hourglass.ProjectedNow;
			// The cooldown starts exactly when the effect ends. With 60 s active and 300 s
			// cooldown, the effect ends at now + 60 s and the cooldown at now + 360 s.
			GameData.World.TimeMashineEffect.EffectEnd = GameData.World.TimeMashineEffect.EffectStart.Add(activeDuration);
			GameData.World.TimeMashineEffect.CooldownStart = GameData.World.TimeMashineEffect.EffectEnd;
			GameData.World.TimeMashineEffect.CooldownEnd = GameData.World.TimeMashineEffect.CooldownStart.Add(cooldownDuration);

			Work.Tick();
		}

		public void OnClick()
		{
			if(Ready)
			{
				Game.PopupView.CreatePopupSteamEngine(this);
			}
		}

	}
}
