using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;

/// <summary>
/// Shape of the JSON stored under "liveEvents" and read with JsonUtility.
/// </summary>
[Serializable]
public class LiveEventsSettings
{
    public List<LiveEventSetting> events;
}

[Serializable]
public class LiveEventSetting
{
    /// <summary>
    /// Day comes before month, and hours use the 24-hour clock.
    /// </summary>
    public const string timeFormat = "dd/MM/yyyy HH:mm:ss";
    /// <summary>
    /// Start date for the live events.
    /// </summary>
    public string start;

    /// <summary>
    /// End date for the live events.
    /// </summary>
    public string end;

    /// <summary>
    /// Name for the live events, mandatory and unique.
    /// </summary>
    public string name;

    /// <summary>
    /// State for the live events.
    /// </summary>
    public string state;



    private DateTime startDate;
    /// <summary>
    /// Start date for the live events.
    /// </summary>
    public DateTime StartDate
    {
        get
        {
            // AssumeUniversal yields local time, and ToUniversalTime turns it back into UTC. A
            // missing or malformed string gives default(DateTime).
            DateTime.TryParseExact(start, timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out startDate);
            startDate = startDate.ToUniversalTime();
            return startDate;
        }
    }

    private DateTime endDate;
    /// <summary>
    /// End date for the live events.
    /// </summary>
    public DateTime EndDate
    {
        get
        {
            DateTime.TryParseExact(end, timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out endDate);
            endDate = endDate.ToUniversalTime();
            return endDate;
        }
    }

    /// <summary>
    /// State for the live events.
    /// </summary>
    public LiveEventState State
    {
        get
        {
            LiveEventState s = LiveEventState.NONE;

            // A null or empty state gives NONE. Otherwise parsing ignores case, and an unknown
            // name throws.
            if (!string.IsNullOrEmpty(state))
            {
                s = (LiveEventState) Enum.Parse(typeof(LiveEventState), state, true);
            }

            return s;
        }
    }
}
