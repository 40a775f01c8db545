/*
 * Lets a slider advance Hourglass by a fraction of a day, hour, minute or second through
 * AddOffset. Each frame it prints Hourglass.Duration split into days, hours, minutes and seconds,
 * and Awake hides the panel at start.
 */
using DriftwoodIsland.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class TimeSkip : MonoBehaviour
	{

		[SerializeField]
		private TextMeshProUGUI durationText;

		[SerializeField]
		private Slider slider;

		private void Awake()
		{
			gameObject.SetActive(false);
		}

		public void SkipDay()
		{
			// The fraction is truncated: slider 0.5 skips 12 hours, while 0.03 gives 0.72, which
			// truncates to 0 hours.
			var hours = (int)(24 * slider.value);
			Hourglass.AddOffset(new TimeSpan(0, hours, 0, 0));
		}

		public void SkipHour()
		{
			var mins = (int)(60 * slider.value);
			Hourglass.AddOffset(new TimeSpan(0, mins, 0));
		}

		public void SkipMinute()
		{
			var secs = (int)(60 * slider.value);
			Hourglass.AddOffset(new TimeSpan(0, 0, secs));
		}

		public void SkipSecond()
		{
			var ms = (int)(1000 * slider.value);
			Hourglass.AddOffset(new TimeSpan(0, 0, 0, 0, ms));
		}

		private void Update()
		{
			TimeSpan time = Hourglass.Duration;
			durationText.text = string.Format("<#000000FF>TOTAL TIME\n<#8F2FE3FF>days:{0}\n<#2F98E3FF>hours:{1}\n<#D9E32FFF>min:{2}\n<#E3412FFF>sec:{3}",
				time.Days, time.Hours, time.Minutes, time.Seconds);
		}
	}

}
