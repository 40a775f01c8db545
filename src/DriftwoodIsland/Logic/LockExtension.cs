/*
 * Lock helpers for any Base model work through its Lock record: a State flag, an unlock Count and
 * a Blacklisted flag. Unlock clears State and raises Count. On the unlock where Count is still
 * zero, it also stamps CreationTime with the projected now, and LifeDuration and IsOldEnough
 * measure from that time.
 */
using System;
using System.Linq;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic {
	public static class LockExtension {
        public static bool IsLocked(this Base model) {
            return model != null && model.Lock.State;
        }

		public static bool IsSealed(this Base model) {
			return model != null && Mathf.Approximately(model.Lock.Count, 0f);
		}

        public static void Lock(this Base model) {
            if(model == null) {
                return;
            }
			model.Lock.State = true;
        }

		public static bool IsBlacklisted(this Base model) {
			if(model == null) {
				return false;
			}

			return model.Lock.Blacklisted;
		}

		public static void Blacklist(this Base model, bool isBlacklisted) {
			if (model == null) {
				return;
			}

			if (model.Lock == null) {
				return;
			}

			model.Lock.Blacklisted = isBlacklisted;
		}

		public static void Unlock(this Base model) {
			if (model == null) {
				return;
			}
			model.Lock.State = false;
			// The check runs before the increment, so only the unlock where Count is still zero
			// resets the creation time.
			if (model.IsSealed()) {
				model.CreationTime = Hourglass.ProjectedNow;
			}
			++model.Lock.Count;
            
		}
        public static TimeSpan LifeDuration(this Base model) {
            return Hourglass.ProjectedNow.Subtract(model.CreationTime);
        }

        /// <summary>
        /// A null model is never old enough, and equal durations do not count.
        /// </summary>
        public static bool IsOldEnough(this Base model, TimeSpan duration) {
			if(model == null) {
				return false;
			}

            var life = model.LifeDuration();
            return life > duration;
        }
    }
}
