/*
 * Drives the four seasonal live-event triggers, keeping their schedule and state current as time
 * passes. Once the game reports ready, a coroutine loops: it loads each trigger from the saved
 * LiveEvents records and then from the cached "liveEvents" settings JSON. It sleeps until the
 * nearest trigger boundary and then calls UpdateTitleData on the PlayfabConnection. Waking from
 * pause, a GlobalSettings update, or Start each stop the current loop and begin a new one, so the
 * shared _refreshLiveEvent handle tracks the single running loop. Reward calls are routed to a
 * trigger by event name.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    [System.Serializable]
    public class LiveEventManager : UnityEngine.EventSystems.UIBehaviour
    {
        /// <summary>
        /// Set in Awake; the latest enabled instance replaces any earlier one.
        /// </summary>
        public static LiveEventManager instance;
    
        public HalloweenLiveEvent halloweenLiveEvent;
        public WinterLiveEvent winterLiveEvent;
        public ChristmasLiveEvent christmasLiveEvent;
        public ValentinesLiveEvent valentinesLiveEvent;

        /// <summary>
        /// Filled in place from the "liveEvents" JSON on each UpdateTriggers pass.
        /// </summary>
        public LiveEventsSettings settings = new LiveEventsSettings();
        /// <summary>
        /// Keyed by each trigger's name, which must match both LiveEvent.Name and
        /// LiveEventSetting.name for loading to reach it.
        /// </summary>
        public Dictionary<string, LiveEventTrigger> triggers = new Dictionary<string, LiveEventTrigger>();

        protected override void Awake()
        {
            instance = this;
            
            base.Awake();
        
            // Dictionary.Add throws on a repeated key, so the four triggers need distinct names.
            triggers.Add(halloweenLiveEvent.name, halloweenLiveEvent);
            triggers.Add(winterLiveEvent.name, winterLiveEvent);
            triggers.Add(christmasLiveEvent.name, christmasLiveEvent);
            triggers.Add(valentinesLiveEvent.name, valentinesLiveEvent);

            if (_refreshLiveEvent != null)
                StopCoroutine(_refreshLiveEvent);
        }

        protected override void Start()
        {
            base.Start();

            if (_refreshLiveEvent != null)
                StopCoroutine(_refreshLiveEvent);
        
            StartCoroutine(_refreshLiveEvent = RefreshLiveEvent());
        }

        protected override void OnDestroy()
        {
            GlobalSettings.OnUpdate.RemoveListener(OnUpdateTrigger);
            base.OnDestroy();
        }
        
        private void UpdateTriggersWithLiveEvents()
        {
            // Iterates a copy of the values, since loading a trigger can add entries to
            // LiveEvents.
            foreach (LiveEvent value in Collection.GameData.LiveEvents.Values.ToList())
            {
                LiveEventTrigger trigger = null;
                if (triggers.TryGetValue(value.Name, out trigger))
                {
                    trigger.Load(value);
                }
            }
        }

        private void UpdateTriggersWithSettings()
        {
            foreach (LiveEventSetting setting in settings.events)
            {
                LiveEventTrigger trigger = null;
                if (triggers.TryGetValue(setting.name, out trigger))
                {
                    trigger.Load(setting);
                }


            }
        }

        /// <summary>
        /// Clears the cached settings JSON so stale dates are not reapplied before new title data
        /// arrives.
        /// </summary>
        public void ForceLiveEventUpdate()
        {
            GlobalSettings.SetString("liveEvents", null);
            PlayfabConnection pc = SocialManager.GetConnection<PlayfabConnection>();

            if (pc != null)
                pc.UpdateTitleData();
        }

        private void UpdateTriggers()
        {
            // Nothing loads until the Loader exists.
            if (Loader.Instance == null) return;

            // Saved records load first so the settings pass below only updates Start and End on
            // triggers that already hold a record.
            UpdateTriggersWithLiveEvents();

            string liveEvents = GlobalSettings.GetString("liveEvents", null);

            if (liveEvents != null)
            {
                try
                {
                    // Overwrites the existing settings object; on a parse error the exception is
                    // logged and the triggers keep what the saved records gave them.
                    JsonUtility.FromJsonOverwrite(liveEvents, settings);

                    UpdateTriggersWithSettings();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void Reward(string eventId, string rewardId, DriftwoodIsland.Data.Base origin = null)
        {
            LiveEventTrigger trigger = null;
            if (triggers.TryGetValue(eventId, out trigger))
            {
                trigger.Reward(rewardId, origin);
            }

            // Runs even for an unknown eventId, re-evaluating every trigger after the reward.
            UpdateTriggers();
        }

        /// <summary>
        /// On resume the loop restarts, so its wait is worked out again from the current projected
        /// time.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                if (_refreshLiveEvent != null)
                    StopCoroutine(_refreshLiveEvent);

                StartCoroutine(_refreshLiveEvent = RefreshLiveEvent());
            }
        }

        /// <summary>
        /// Every condition must hold before the loop starts; the coroutine polls this each frame.
        /// </summary>
        private bool CheckStart()
        {
            return Game.Instance != null && Game.IsReady && !Game.IsSaving && Loader.Instance != null &&
                   Collection.IsGameDataLoaded && !Collection.DoUpgrade && Hourglass.IsChecked;
        }

        private void OnUpdateTrigger()
        {
            if (_refreshLiveEvent != null)
                StopCoroutine(_refreshLiveEvent);

            StartCoroutine(_refreshLiveEvent = RefreshLiveEvent());
        }

        private IEnumerator _refreshLiveEvent;

        public IEnumerator RefreshLiveEvent()
        {
            yield return new WaitUntil(CheckStart);

            // Removing before adding keeps a single registration across restarts of the loop.
            GlobalSettings.OnUpdate.RemoveListener(OnUpdateTrigger);
            GlobalSettings.OnUpdate.AddListener(OnUpdateTrigger);

            while (true)
            {
                UpdateTriggers();

                PlayfabConnection pc = SocialManager.GetConnection<PlayfabConnection>();

                if (pc != null)
                {
                    // Upper bound of one day in seconds; each trigger can only shorten it.
                    float delay = 24 * 60 * 60;
                    foreach (var pair in triggers)
                    {
                        LiveEventTrigger _trigger = pair.Value;
                        LiveEvent _liveEvent = _trigger.LiveEvent;
                        LiveEventState _state = _trigger.GetState();

                        System.TimeSpan t = System.TimeSpan.Zero;
                        float _delay = 24 * 60 * 60;
                        switch (_state)
                        {
                            // ENDED and NONE leave t at zero, which sets that trigger's wait to 60
                            // seconds below.
                            case LiveEventState.ENDED:
                                break;
                            case LiveEventState.ACTIVE:
                                t = _liveEvent.End - Hourglass.ProjectedNow;
                                break;
                            case LiveEventState.WAITING:
                                t = _liveEvent.Start - Hourglass.ProjectedNow;
                                break;
                            case LiveEventState.NONE:
                                break;
                        }

                        // A boundary already passed also falls here. For example, an active event
                        // ending in 2 hours gives 7200 and a waiting one starting in 30 minutes
                        // gives 1800, so the loop sleeps 1800 seconds.
                        if (t <= System.TimeSpan.Zero)
                        {
                            _delay = 60;
                        }
                        else
                        {
                            _delay = (float) t.Duration().TotalSeconds;
                        }

                        if (_delay <= delay)
                        {
                            delay = _delay;
                        }
                    }

                    yield return new WaitForSeconds(delay);

                    pc.UpdateTitleData();
                }
                else
                {
                    // With no PlayFab connection the loop retries on the next frame.
                    yield return null;
                }
            }
        }
    }
}
