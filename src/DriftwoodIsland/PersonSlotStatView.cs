/*
 * Shows one slot that is either empty or holds a Person, with a button, a title label and an
 * optional bar for the person's remaining work time. Setting Model clears onClick and redraws
 * through DoUpdate, so assign onClick after Model. Setting Interactable also redraws through
 * DoUpdate. OnClick passes the current model to the handler. UseTime, ShowTime and OverrideText
 * only store their values, so they take effect on the next DoUpdate, and Clear resets them.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class PersonSlotStatView : StatView
	{
		public UnityEngine.Events.UnityAction<DriftwoodIsland.Data.Person> onClick;

		[SerializeField] private Image activeImage;
		[SerializeField] private RectMask2D mask;

		[SerializeField, Header("Slots")]
		private Sprite EmptySlot;

		[SerializeField]
		private Sprite EmptyBackground;

		[SerializeField]
		private Sprite ActiveBackground;

		[SerializeField]
		private Sprite DisabledBackground;

		[SerializeField]
		private Button button;

		[SerializeField, Header("Icons")]
		private Sprite ExitSprite;

		[SerializeField]
		private Sprite ClockSprite;

		private bool useTime = false;
		public bool UseTime
		{
			set
			{
				useTime = value;
			}
		}

		private bool showTime = false;
		public bool ShowTime
		{
			set
			{
				showTime = value;
			}
		}

		private string overrideText = null;
		public string OverrideText
		{
			get { return overrideText; }
			set { overrideText = value;  }
		}

		public bool Interactable
		{
			get
			{
				return button.interactable;
			}
			set
			{
				button.interactable = value;
				DoUpdate();
			}
		}

		public void OnClick()
		{
			if(onClick != null)
			{
				onClick(model);
			}
		}

		private Person model;
		public Person Model
		{
			get
			{
				return model;
			}
			set
			{
				model = value;
				onClick = null;
				DoUpdate();
			}
		}

		public void DoUpdate()
		{
			if(model == null)
			{
				button.enabled = false;
				statText.gameObject.SetActive(false);
				iconImage.gameObject.SetActive(false);
				// An empty slot hides the label, the icon and the progress mask, and shows only
				// the empty-slot sprite.
				fullImage.overrideSprite = EmptySlot;
				mask.gameObject.SetActive(false);
				return;
			}
			else if(model != null)
			{
				button.enabled = true;
				statText.gameObject.SetActive(true);
				iconImage.gameObject.SetActive(true);
				fullImage.overrideSprite = button.interactable ? EmptyBackground : DisabledBackground;
				activeImage.overrideSprite = button.interactable ? ActiveBackground : DisabledBackground;

				string workStr = string.Empty;
				if(model != null && model.DescriptionInfo != null && !string.IsNullOrEmpty(model.DescriptionInfo.Title))
				{
					workStr = model.DescriptionInfo.Title;
				}

				// A non-empty OverrideText replaces the person's title, and either text is
				// upper-cased.
				string text = !string.IsNullOrEmpty(this.overrideText) ? this.overrideText.ToUpper() : workStr.ToUpper();

				if(button.interactable && useTime)
				{
					mask.gameObject.SetActive(true);
					System.DateTime worked = Work.WorkStart(model);
					System.DateTime end = Work.WorkEnd(model);
					System.DateTime now = Hourglass.ProjectedNow;
					System.TimeSpan total = end - worked;
					System.TimeSpan diff = end - now;
					double sec = total.TotalSeconds;
					double left = diff.TotalSeconds;
					// The mask width is the share of the work period still left. With work from
					// 10:00 to 12:00 and now at 11:30, 1800 of 7200 seconds remain, so percent is
					// 0.25. Once the end has passed, percent is 0.
					float percent = (float)(left <= 0 ? 0 : left / sec);
					activeImage.rectTransform.sizeDelta = fullImage.rectTransform.sizeDelta;
					mask.rectTransform.anchorMax = new Vector2(percent, mask.rectTransform.anchorMax.y);
					mask.rectTransform.sizeDelta = Vector2.zero;
					iconImage.overrideSprite = showTime ? ClockSprite : ExitSprite;
					DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
					// ShowTime switches the label to the remaining time and the icon to the clock;
					// otherwise the exit icon and the title are shown.
					statText.text = showTime ? DisplayUtil.ToString(diff, false, true) : text;
				}
				else if(button.interactable)
				{
					mask.gameObject.SetActive(true);
					activeImage.rectTransform.sizeDelta = fullImage.rectTransform.sizeDelta;
					// When the slot is interactable but not timed, the active image is shown at
					// full width.
					mask.rectTransform.anchorMax = new Vector2(1, mask.rectTransform.anchorMax.y);
					mask.rectTransform.sizeDelta = Vector2.zero;
					statText.text = text;
				}
				else
				{
					statText.text = text;
				}
			}
		}

		public override void Clear()
		{
			showTime = false;
			useTime = false;
			overrideText = null;
			iconImage.overrideSprite = ExitSprite;
			base.Clear();
		}
	}
}
