/*
 * Event whose listeners receive the ValuePackData involved.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
    public class ValuePackEvent : UnityEvent<ValuePackData>
    { 
    }
}
