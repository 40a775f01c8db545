/*
 * Builds TimeSpans from Duration records, locations and assignments. Explore locations pick a
 * search or discover duration depending on their state. A running assignment reports its remaining
 * time against Hourglass.ProjectedNow. When the world's time-machine effect is active, projected
 * durations collapse to fixed short buckets, except for Rehab.
 */
using System;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic {
	public static class DurationExtension {
		/// <summary>
		/// Only the Days, Hours, Minutes and Seconds components are passed on, so milliseconds are
		/// dropped.
		/// </summary>
		public static TimeSpan Countdown(this Duration duration, TimeSpan countdown) {
			return Countdown(duration, countdown.Days, countdown.Hours, countdown.Minutes, countdown.Seconds);
		}

		/// <summary>
		/// Overwrites the Duration's fields and then reads them back.
		/// </summary>
		public static TimeSpan Countdown(this Duration duration, int days, int hours, int minutes, int seconds) {
			duration.Days = days;
			duration.Hours = hours;
			duration.Minutes = minutes;
			duration.Seconds = seconds;

			return duration.Countdown();
		}

		public static TimeSpan Countdown(this Duration duration) {
			return new TimeSpan(duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
		}


		public static TimeSpan Countdown(this Location location) {
			if (location.IsBusyWorking()) {
				return location.Assignment.Countdown();
			}

			return location.Duration();
		}

		/// <summary>
		/// For an Explore location, search time applies only when parts are enabled and there are
		/// no stories. Any location with stories gets a 1 ms duration.
		/// </summary>
		public static TimeSpan Duration(this Location location) {
			if (location is Explore) {
				Explore explore = location as Explore;
				if (explore.IsSearch() && Collection.GameData.World.UseParts && !explore.HasStories()) {
					return explore.Search.Duration.Countdown();
				} else if (!explore.HasStories()){
					return explore.Discover.Duration.Countdown();
				} else {
					return new TimeSpan(0, 0, 0, 0, 1);
				}
			}

			return location.Duration.Countdown();
		}

		public static TimeSpan Countdown(this Assignment assignment) {
			return assignment.End.Subtract(Hourglass.ProjectedNow);
		}

		private static TimeSpan hourTimeSpan = new TimeSpan(0,45,0);
		private static TimeSpan minuteTimeSpan = new TimeSpan(0,1,0);
		private static TimeSpan secondTimeSpan = new TimeSpan(0,0,3);

		private static TimeSpan hourLimit = new TimeSpan(2, 0, 0);
		private static TimeSpan minuteLimit = new TimeSpan(0, 10, 0);
		private static TimeSpan secondLimit = new TimeSpan(0, 0, 3);

		public static TimeSpan ProjectedDuration(this Location location) {
			if (location is Rehab) {
				return location.Duration();
			}
			return ProjectDuration(location.Duration());
		}

		public static TimeSpan ProjectedCountdown(this Location location) {
			if (location.IsOccupied() && location.Assignment.State == AssignmentState.Active) {
				return location.Countdown();
			}
			return location.ProjectedDuration();
		}

		/// <summary>
		/// Inverse of the assignment timing: the start that would put the location at this fraction
		/// of its projected duration now.
		/// </summary>
		private static DateTime ProjectStart(Location location, double progress) {
			TimeSpan countdown = location.ProjectedDuration();
			return Hourglass.ProjectedNow.AddMilliseconds(-countdown.TotalMilliseconds * progress);
		}

		private static DateTime ProjectEnd(Location location, double progress) {
			TimeSpan countdown = location.ProjectedDuration();
			return Hourglass.ProjectedNow.AddMilliseconds(countdown.TotalMilliseconds * (1f - progress));
		}

		private static  TimeSpan ProjectCountdown(TimeSpan timeSpan) {
			return new TimeSpan();
		}

		/// <summary>
		/// Thresholds are checked from largest to smallest. With the effect active, 3 hours becomes
		/// 45 minutes, 30 minutes becomes 1 minute, 5 seconds becomes 3 seconds, and 2 seconds
		/// stays 2 seconds.
		/// </summary>
		private static TimeSpan ProjectDuration(TimeSpan timeSpan) {
			if (Collection.GameData.World.TimeMashineEffect != null && Collection.GameData.World.TimeMashineEffect.IsActive()) {
				if (timeSpan >= hourLimit) {
					return hourTimeSpan;
				}
				if (timeSpan >= minuteLimit) {
					return minuteTimeSpan;
				}
				if (timeSpan >= secondLimit) {
					return secondTimeSpan;
				}
				return timeSpan;
			}
			return timeSpan;
		}
	}
}
