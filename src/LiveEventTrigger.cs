/*
 * Base behaviour for one live event, built around a LiveEvent record it either adopts or creates.
 * GetState compares Hourglass.ProjectedNow with the record's Start and End. SwitchState stores the
 * result and calls UpdateState on every evaluation. It fires one of the four On* hooks only when
 * the stored state changes. Subclasses override the hooks, UpdateState and the condition queries
 * to add gameplay.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using UnityEngine;
using Object = DriftwoodIsland.Data.Base;

[Serializable]
public class LiveEventTrigger
{
    public string name;

    protected LiveEvent liveEvent;
    
    public LiveEvent LiveEvent
    {
        get { return liveEvent; }
    }

    public virtual void OnEventWaiting()
    {
    }

    public virtual void OnEventActive()
    {
    }

    public virtual void OnEventEnded()
    {
    }

    public virtual void OnEventNone()
    {
    }

    /// <summary>
    /// Looks up each id in the Collection and sets its blacklist flag; Locations being blacklisted
    /// are also cancelled.
    /// </summary>
    protected void Blacklist(List<string> ids, bool isBlacklisted)
    {
        foreach (string id in ids)
        {
            Object obj = Collection.GetObject(id);
            obj.Blacklist(isBlacklisted);

            if(isBlacklisted && obj is Location)
                (obj as Location).Cancel();
        }
    }

    /// <summary>
    /// Adopts a saved record and applies UpdateState without firing any On* hook, since the stored
    /// state is not compared.
    /// </summary>
    public virtual void Load(LiveEvent liveEvent)
    {
        this.liveEvent = liveEvent;
        UpdateState();
    }

    /// <summary>
    /// ENDED also counts, so callers treat a finished event like a running one.
    /// </summary>
    public virtual bool IsActive()
    {
        var state = GetState();

        return state == LiveEventState.ACTIVE || state == LiveEventState.ENDED;
    }
    
    public virtual bool IsComplete()
    {
        return false;
    }
    
    public virtual bool HasConditions()
    {
        return true;
    }
    
    public virtual bool HasFogOfWar()
    {
        return false;
    }

    public virtual void Reward(string id, DriftwoodIsland.Data.Base origin)
    {

    }
    
    /// <summary>
    /// Checks run in order: enforced clock, a loaded record, then the subclass conditions. Exactly
    /// at End neither the ACTIVE test nor the ENDED test passes, so that instant yields NONE.
    /// </summary>
    public virtual LiveEventState GetState()
    {
        if (!Hourglass.IsEnforced)
            return LiveEventState.NONE;
        
        if (liveEvent == null)
            return LiveEventState.NONE;

        if(!HasConditions())
            return LiveEventState.NONE;
        
        
        if (Hourglass.ProjectedNow < liveEvent.Start)
        {
            return LiveEventState.WAITING;
        }

        if (liveEvent.Start <= Hourglass.ProjectedNow && Hourglass.ProjectedNow < liveEvent.End)
        {
            return LiveEventState.ACTIVE;
        }

        if (Hourglass.ProjectedNow > liveEvent.End)
        {
            return LiveEventState.ENDED;
        }

        return LiveEventState.NONE;
    }

    /// <summary>
    /// Creates and registers a record on first load; later loads only move Start and End, keeping
    /// the name and saved state.
    /// </summary>
    public virtual void Load(LiveEventSetting setting)
    {
        if (liveEvent == null)
        {
            liveEvent = new LiveEvent();

            Collection.GameData.LiveEvents.Add(setting.name, liveEvent);
            
            liveEvent.Start = setting.StartDate;
            liveEvent.End = setting.EndDate;
            liveEvent.Name = setting.name;
            // Starting at NONE makes any other computed state count as a change, so the matching
            // hook fires on first load.
            liveEvent.State = LiveEventState.NONE;

            SwitchState(GetState());
            return;
        }
        
        liveEvent.Start = setting.StartDate;
        liveEvent.End = setting.EndDate;
        
        SwitchState(GetState());
    }

    protected virtual void UpdateState()
    {
    }

    /// <summary>
    /// UpdateState runs before the hook, so the hook sees the new state's side effects already
    /// applied.
    /// </summary>
    protected virtual void SwitchState(LiveEventState state)
    {
        bool changed = liveEvent.State != state;

        if (!changed)
        {
            UpdateState();
            return;
        }

        liveEvent.State = state;
        UpdateState();
        switch (state)
        {
            case LiveEventState.NONE:
                OnEventNone();
                break;
            case LiveEventState.WAITING:
                OnEventWaiting();
                break;
            case LiveEventState.ACTIVE:
                OnEventActive();
                break;
            case LiveEventState.ENDED:
                OnEventEnded();
                break;
        }
    }
}
