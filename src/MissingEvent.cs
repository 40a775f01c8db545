/*
 * UnityEvent that delivers a MissingInfo to its listeners.
 */
using UnityEngine;
using DriftwoodIsland.Data;

public class MissingEvent
    : UnityEngine.Events.UnityEvent<MissingInfo>
{

}
