/*
 * Grants the resources that occupied labor stations produced while the game was closed or paused.
 * On Awake and on every resume, a coroutine waits for game data, loads the tracking record from
 * world data, waits for the server time check, and then sums each station's production from the
 * tracked start to now, per resource. The totals are stored on the tracking record and are either
 * shown in a dialog for long absences or granted at once. On pause, the last tick time goes to
 * PlayerPrefs as a fallback, which Load prefers when it is earlier than the saved start. The
 * static Done flag is cleared on pause and set when the coroutine finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class LaborManager : MonoBehaviour
    {
        public static LaborManager instance = null;
        private const string LABOR_SAVE_TAG = "offline_labor_tracking";

        /// <summary>
        /// Per-resource totals from the latest offline run; CalculateOfflineProduction reads this,
        /// so TriggerOfflineProduction must fill it first.
        /// </summary>
        private Dictionary<Resource, ItemModifier> dict;
        public const float BOOST = 0.5f;
        public LaborTracking LaborTracking
        {
            // Each read reloads from world data, which also consumes the PlayerPrefs fallback.
            get { Load(); return tracking; }
        }
        private LaborTracking tracking;
        private DateTime lastLaborTick;
        private const string FALLBACK_TAG = "fallback";
        private static bool done;
        public static bool Done { get { return done; } }

        /// <summary>
        /// Ten minutes, in seconds; offline spans longer than this show the dialog instead of
        /// granting directly.
        /// </summary>
        public const double SHOW_DIALOG_SECONDS_LIMIT = 10 * 60;

        void Awake()
        {
            instance = this;
            // Stopping by name first keeps a restart from running two copies at once; the string
            // overload only stops coroutines that were started by name.
            StopCoroutine("TriggerOfflineProduction");
            StartCoroutine("TriggerOfflineProduction");
        }
        void Start()
        {
        }

        void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                StopCoroutine("TriggerOfflineProduction");
                StartCoroutine("TriggerOfflineProduction");
            }
            else
            {
                // On pause, the last tick is written into the tracking start and also kept in
                // PlayerPrefs so Load can read it back.
                done = false;
                Save();
                PlayerPrefs.SetString(FALLBACK_TAG, Hourglass.DateTimeToString(lastLaborTick));
                PlayerPrefs.Save();
            }
        }

        public void Tick()
        {
            if (tracking == null)
            {
                return;
            }

            // Ticks are ignored until tracking exists, so lastLaborTick only moves once data is
            // loaded.
            lastLaborTick = Hourglass.ProjectedNow;
        }

        public LaborTracking Save()
        {
            if (tracking == null)
            {
                // A record created here is not attached to world data; Load is what attaches a new
                // one.
                tracking = new LaborTracking();
            }

            tracking.Start = lastLaborTick;

            return tracking;
        }

        public void Load()
        {
            tracking = Collection.GameData.World.LaborTracking;

            if (tracking == null)
            {
                tracking = Collection.GameData.World.LaborTracking = new LaborTracking();
                tracking.Start = Hourglass.ProjectedNow;
            }

            // The fallback defaults to the saved start, and the earlier of the two wins. For
            // example, a fallback of 10:00 and a saved start of 10:05 give 10:00, so the longer
            // span is counted. The key is then deleted so it is used only once.
            var s = PlayerPrefs.GetString(FALLBACK_TAG, Hourglass.DateTimeToString(tracking.Start));
            var dateTime = Hourglass.DateTimeFromString(s);
            lastLaborTick = dateTime < tracking.Start ? dateTime : tracking.Start;
            PlayerPrefs.DeleteKey(FALLBACK_TAG);
            PlayerPrefs.Save();
        }

        bool WaitForGameAvailable()
        {
            return Game.IsReady && Collection.IsGameDataLoaded;
        }
        bool WaitForServerTime()
        {
            return Game.IsReady && !Game.IsSaving && Game.IsLoaded && Hourglass.IsChecked;
        }
        IEnumerator TriggerOfflineProduction()
        {
            // Load needs the game data, while the production sums also need the checked server
            // time, hence the two waits.
            yield return new WaitUntil(WaitForGameAvailable);
            Load();

            yield return new WaitUntil(WaitForServerTime);

            // first, gain wanted items
            GainOfflineProduction();

            // tally labor production
            var trackingStart = tracking.Start;
            tracking.End = Hourglass.ProjectedNow;
            var trackingEnd = tracking.End;
            // A zero or negative span, for example from a clock earlier than the saved start, is
            // handled by the fail-fast branch below.
            var timeOffline = trackingEnd - trackingStart;

            // The start is reset right away so the same span is not counted twice, and the
            // stations' own span starts here too, so the running tick does not pay it again.
            tracking.Start = Hourglass.ProjectedNow;
            Work.InitLabor();

            // fail fast
            if (timeOffline <= TimeSpan.Zero)
            {
                // Stored production from an earlier run is discarded here instead of granted.
                ClearOfflineProduction();
                done = true;
                yield break;
            }

            // Only stations that both have production and are occupied take part.
            var labors = Collection.GetGroup<Labor>("labor").FindAll(x => x.HasProduction() && x.IsOccupied());

            dict = new Dictionary<Resource, ItemModifier>();

            foreach (var x in labors)
            {
                var resource = x.ItemModifier.Item as Resource;
                ItemModifier im = null;

                // Stations making the same resource add into one modifier; two stations yielding 3
                // and 4 give one entry of 7.
                if (!dict.TryGetValue(resource, out im))
                {
                    im = new ItemModifier { Item = resource };
                    dict.Add(resource, im);
                }
                im.Current += (x.Production(trackingStart, trackingEnd)).Current;
            }

            var check = dict.Keys.ToList();

            // fail fast, no resources to gain
            if (check.Count == 0)
            {
                done = true;
                yield break;
            }

            // clear empty entries
            for (var i = check.Count - 1; i >= 0; i--)
            {
                // The loop walks a copy of the keys, because removing from the dictionary while
                // enumerating it would throw.
                ItemModifier im = null;
                if (dict.TryGetValue(check[i], out im) && Mathf.Approximately(im.Current, 0f))
                {
                    // remove for empty entry
                    dict.Remove(check[i]);
                }
            }

            // The unboosted result is stored first; a boosted one can overwrite it later through
            // SaveOfflineProduction(true).
            SaveOfflineProduction(false);

            // For example, 15 minutes offline with at least one entry over 1 shows the dialog,
            // while 5 minutes grants everything at once.
            if(timeOffline > TimeSpan.FromSeconds(SHOW_DIALOG_SECONDS_LIMIT)
            && tracking.Production != null 
            && tracking.Production.Count > 0)
            {
                LaborTrackerView.instance.Show();
            }
            else
            {
                GainOfflineProduction();
            }
            done = true;
        }

        public void SaveOfflineProduction(bool boosted)
        {		
            if (tracking == null)
            {
                // failsafe - just load up the game if it is not already done!				
                Load();
            }
            // Replaces any stored production with a fresh calculation from the totals.
            tracking.Production = CalculateOfflineProduction(boosted);
        }


        public void ClearOfflineProduction()
        {
            if (tracking == null)
            {
                // failsafe - just load up the game if it is not already done!
                Load();
            }

            tracking.Production = null;
        }

        public void GainOfflineProduction()
        {
            if (tracking == null)
            {
                return;
            }

            if (tracking.Production == null)
            {
                return;
            }

            foreach (var x in tracking.Production)
            {
                x.Item.Change(
                      x.Add(),
                      ResourceChangeType.Gain,
                      "offline labor production",
                      "offline production"
                 );
            }

            // Clearing after granting keeps the same production from being granted twice.
            ClearOfflineProduction();
        }

        public List<ItemModifier> CalculateOfflineProduction(bool boost)
        {
            var list = new List<ItemModifier>();
            foreach (var x in dict)
            {
                var item = x.Value;

                if(boost) // boost
                {
                    // This multiplies the modifier stored in the dictionary itself, so 10 becomes
                    // 15 and a second boosted call would give 22.5.
                    item.Current *= 1.0f + 0.5f; // BOOST
                }

                // The threshold is checked after the boost, so 0.8 is dropped unboosted but kept
                // as 1.2 when boosted.
                if (item.Current < 1f) // ignore resources less than 1
                {
                    continue;
                }

                list.Add(item);
            }
            var order = Game.ResourcesView.Order;
            // Entries follow the resource view's order; ids missing from it get index -1 and sort
            // first.
            list = list.OrderBy(x => order.IndexOf(x.Item.Id)).ToList();

            return list;
        }
    }
}
