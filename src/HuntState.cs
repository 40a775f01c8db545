/*
 * Captures a hunt's phase and timing at one moment. Create classifies the current time against the
 * start and end times and also stamps the data's HuntCurrent with the projected time.
 */
using System;
using UnityEngine.Events;
using DriftwoodIsland.Data;

public struct HuntState
{
    public HuntStateType Type;
    public TimeSpan TimeRemaining;
    public TimeSpan TimeTotal;
    public HuntData Data;
    public HuntSettings Settings;

    public static HuntState Create(HuntData data, HuntSettings settings, DateTime current, DateTime start, DateTime end, TimeSpan cooldown, TimeSpan duration)
    {
        var state = new HuntState();

        state.Data = data;
        state.Settings = settings;
        // The data may be null, in which case the timestamp is skipped.
        if(state.Data != null)
        {
		    state.Data.HuntCurrent = Hourglass.ProjectedNow;
        }

        // Without enforced time, the state is None whatever the times are.
        if (!Hourglass.IsEnforced)
        {
            state.Type = HuntStateType.None;
        }
        else if (current < start && current < end)
        {
            // Before the start, the time remaining counts down to the start and the total is the
            // cooldown.
            state.Type = HuntStateType.Waiting;
            state.TimeRemaining = start - current;
            state.TimeTotal = cooldown;
        }
        else if (start < current && current < end)
        {
            // Between start and end, the time remaining counts down to the end and the total is
            // the duration.
            state.Type = HuntStateType.Active;
            state.TimeRemaining = end - current;
            state.TimeTotal = duration;
        }
        else if (start < current && end < current)
        {
            // Once past the end, both times are zero.
            state.Type = HuntStateType.Over;
            state.TimeRemaining = TimeSpan.Zero;
            state.TimeTotal = TimeSpan.Zero;
        }

        // A current time exactly equal to start or end matches no branch and leaves Type at its
        // default value with zero times.
        return state;
    }

    public static HuntState Offline
    {
        // A state with type None and nothing else set.
        get { return new HuntState { Type = HuntStateType.None }; }
    }

    public override string ToString()
    {
        return string.Format("[HuntState: Type:{0}, TimeRemaining: {1} ]", Type.ToString(), TimeRemaining.TotalSeconds );
    }
}
