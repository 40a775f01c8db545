/*
 * Extension helpers for bounded amounts, modifiers, timed assignments, timed effects and icons.
 * Modifiers turn into Change records through Add, and Remove takes that record's Inverse.
 * Amount.Change applies such a record to an amount, clamping unless Underflow or Overflow is set,
 * and returns the applied magnitudes. The timing helpers measure against Hourglass.ProjectedNow
 * rather than the wall clock.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic {
	public static class BaseExtension {
		/// <summary>
		/// Rounds both values before comparing, so a Current of 0.4 with Min 0 counts as empty.
		/// Unlimited amounts are never empty.
		/// </summary>
		public static bool IsEmpty(this Amount amount) {
			if (amount.Unlimited) {
				return false;
			}

			int curr = Mathf.RoundToInt(amount.Current);
			int min = Mathf.RoundToInt(amount.Min);

			if (curr <= min) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Rounds like IsEmpty, so a Current of 99.6 with Max 100 counts as full.
		/// </summary>
		public static bool IsFull(this Amount amount) {

			if (amount != null && amount.Unlimited) {
				return false;
			}

			int curr = Mathf.RoundToInt(amount.Current);
			int max = Mathf.RoundToInt(amount.Max);

			if (curr >= max) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Fraction of the way from Min to Max, clamped to 0..1. For example, Min 0, Max 200 and
		/// Current 50 give 0.25. Equal bounds give 0 instead of dividing by zero.
		/// </summary>
		public static float Progress(this Amount amount) {
			float progress = Mathf.Approximately(amount.Max - amount.Min, 0) ? 0 : (amount.Current - amount.Min) / (amount.Max - amount.Min); 
			progress = Mathf.Clamp(progress, 0, 1);
			return progress;
		}

		public static Change ToParticle(this Amount amount) {
			return new Change {
				min = amount.Min,
				max = amount.Max,
				current = amount.Current
			};
		}

		/// <summary>
		/// Max is applied first, so current clamps against the new Max, while Min is applied last,
		/// so current clamps against the old Min. Sequence is bumped even for unlimited amounts.
		/// Each returned field is the absolute size of what was applied.
		/// </summary>
		public static Change Change(this Amount amount, Change change) {
			if (!amount.Unlimited) {
				if (!Mathf.Approximately(0, change.max)) {
					amount.Max += change.max;
					change.max = Math.Abs(change.max);
				}

				if (!Mathf.Approximately(0, change.current)) {
					float curr = change.current;
					// The reported change is trimmed to what actually fits. With Current 3 and a
					// change of -5 without Underflow, it reports 3.
					if (!amount.Underflow && amount.RawCurrent + change.current < amount.Min) {
						change.current = amount.Current;
					}
					// Uses the untrimmed value. With Current 8, Max 10 and +5 without Overflow, it
					// reports 2, and RawCurrent goes to 13 and is then clamped to 10.
					if (!amount.Overflow && amount.RawCurrent + curr > amount.Max) {
						change.current = amount.Max - amount.Current;
					}

					amount.RawCurrent += curr;

					if (!amount.Underflow) {
						amount.RawCurrent = amount.RawCurrent < amount.Min ? amount.Min : amount.RawCurrent;
					}

					if (!amount.Overflow) {
						amount.RawCurrent = amount.RawCurrent > amount.Max ? amount.Max : amount.RawCurrent;
					}
					change.current = Math.Abs(change.current);
				}

				if (!Mathf.Approximately(0, change.min)) {
					amount.Min += change.min;
					change.min = Math.Abs(change.min);
				}
			}
			amount.Sequence++;

			return change;
		}

		public static void Change(this Modifier modifier, Change change) {
			modifier.Min += change.min;
			modifier.Max += change.max;
			modifier.Current += change.current;
		}

		public static Change Add(this Modifier modifier) {
			return new Change {
				min = modifier.Min,
				max = modifier.Max,
				current = modifier.Current
			};
		}

		/// <summary>
		/// Writes into the modifier itself before converting it. With item Current 400 and
		/// PercentCurrent 0.1, a TargetCurrent of "percentCurrent" sets Current to 40. Any other
		/// target string leaves the field as it was.
		/// </summary>
		public static Change Add(this ItemModifier modifier) {
			float percentCurrent = modifier.Item.Amount.Current * modifier.PercentCurrent;
			float percentMax = modifier.Item.Amount.Max * modifier.PercentMax;
			if (!string.IsNullOrEmpty(modifier.TargetCurrent)) {
				switch (modifier.TargetCurrent) {
				case "percentCurrent":
					modifier.Current = percentCurrent;
					break;
				case "percentMax":
					modifier.Current = percentMax;
					break;
				}
			}
			if (!string.IsNullOrEmpty(modifier.TargetMax)) {
				switch (modifier.TargetMax) {
				case "percentCurrent":
					modifier.Max = percentCurrent;
					break;
				case "percentMax":
					modifier.Max = percentMax;
					break;
				}
			}
			return ((Modifier)modifier).Add();
		}

		public static Change AddRecalculated(this ItemModifier modifier) {
			Change change = modifier.Add();

			change.current = RecalculateCost(change.current);

			change.max = RecalculateCost(change.max);

			return change;
		}

		/// <summary>
		/// Magnitudes under 1000 are floored to a whole number. orderOfMagnitude is the digit count
		/// of the floored value, for example 5 for 12345.6.
		/// </summary>
		private static float RecalculateCost(float cost) {
			int res = 0;
			int denominator = Mathf.FloorToInt(cost);
			int orderOfMagnitude = Mathf.Abs(denominator).ToString().Length;

			if (Mathf.Abs(cost) < 1000) {
				res = Mathf.FloorToInt(cost);
			} else if (Mathf.Abs(cost) >= 1000) {
				res = Mathf.FloorToInt(cost / Mathf.Pow(10, orderOfMagnitude - 1) * Mathf.Pow(10, orderOfMagnitude - 1));
			}

			return res;
		}

		public static Change Remove(this Modifier modifier) {
			Change change = modifier.Add().Inverse;
			return change;
		}

		/// <summary>
		/// Elapsed fraction of Start..End at the projected now, clamped to 0..1 and cached on the
		/// assignment. For a 10:00 to 11:00 assignment checked at 10:15, it gives 0.25.
		/// </summary>
		public static double Progress(this Assignment assignment) {
			TimeSpan unitRemainingTime = assignment.End.Subtract(Hourglass.ProjectedNow);
			TimeSpan timeSpan = assignment.End.Subtract(assignment.Start);
			double delta = timeSpan.TotalMilliseconds - unitRemainingTime.TotalMilliseconds;
			assignment.Progress = Math.Abs(delta) <= 0 ? 0 : delta / timeSpan.TotalMilliseconds;
			assignment.Progress = Math.Max(Math.Min(assignment.Progress, 1), 0);
			return assignment.Progress;
		}

		/// <summary>
		/// Re-anchors the assignment so that progress is already done, using the location's
		/// projected duration. For 60 minutes at 0.25, Start becomes now minus 15 minutes and End
		/// becomes now plus 45 minutes. Milliseconds are cast to int. Returns the total duration.
		/// </summary>
		public static double Progress(this Assignment assignment, double progress) {
			double totalMilliseconds = assignment.Location.ProjectedDuration().TotalMilliseconds;
			TimeSpan start = new TimeSpan(0, 0, 0, 0, (int)(progress * totalMilliseconds));
			TimeSpan end = new TimeSpan(0, 0, 0, 0, (int)((1f - progress) * totalMilliseconds));
			assignment.Start = Hourglass.ProjectedNow.Subtract(start);
			assignment.End = Hourglass.ProjectedNow.Add(end);
			return totalMilliseconds;
		}

		public static bool IsReady(this TimedEffect timedEffect) {
			if (timedEffect == null) {
				return false;
			}

			return timedEffect.CooldownEnd < Hourglass.ProjectedNow;
		}

		public static bool IsActive(this TimedEffect timedEffect) {
			return IsActive(timedEffect, Hourglass.ProjectedNow);
		}

		/// <summary>
		/// Half-open window: active at EffectStart, inactive at EffectEnd.
		/// </summary>
		public static bool IsActive(this TimedEffect timedEffect, DateTime time) {
			if (timedEffect == null) {
				return false;
			}

			return timedEffect.EffectStart <= time && time < timedEffect.EffectEnd;
		}

		/// <summary>
		/// A null effect counts as cooling down, while IsReady and IsActive report false for null.
		/// Both cooldown bounds are exclusive.
		/// </summary>
		public static bool IsCooldown(this TimedEffect timedEffect) {
			if (timedEffect == null) {
				return true;
			}

			return timedEffect.CooldownStart < Hourglass.ProjectedNow && Hourglass.ProjectedNow < timedEffect.CooldownEnd;
		}

		/// <summary>
		/// Length of the overlap between the effect window and start..end. An effect from 10:00 to
		/// 12:00 measured over 11:00 to 13:00 yields one hour.
		/// </summary>
		public static TimeSpan DurationActive(this TimedEffect timedEffect, DateTime start, DateTime end) {
			if (timedEffect == null) {
				return TimeSpan.Zero;
			}

			if (timedEffect.EffectEnd > start && timedEffect.EffectStart < end) {
				DateTime effectiveStart = timedEffect.EffectStart < start ? start : timedEffect.EffectStart;
				DateTime effectiveEnd = timedEffect.EffectEnd > end ? end : timedEffect.EffectEnd;
				return effectiveEnd - effectiveStart;
			}
			return TimeSpan.Zero;
		}

		public static Sprite GetIcon(this IconInfo iconInfo) {
			if (iconInfo == null) {
				return null;
			}
			return Collection.GetIcon(iconInfo.IconId);
		}
	}
}
