/*
 * A live event trigger that unblacklists its locations only while the event is active. When the
 * event ends, it cancels work on each of those explore locations and locks them. The event counts
 * as complete once the configured person is unsealed, and fog of war stays until then. The
 * conditions check the meadow explore, which is looked up once and cached.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

	[System.Serializable]
	public class HalloweenLiveEvent : LiveEventTrigger
	{
		[UnityEngine.HeaderAttribute("Map")]
		public bool mapNew; 
		public bool showMonster; 

		[UnityEngine.HeaderAttribute("People")]
		public bool useZombies;
	    [UnityEngine.HeaderAttribute("Locations")]
	    public List<string> locations;

	    [UnityEngine.HeaderAttribute("Stories")]

	    [UnityEngine.HeaderAttribute("Intro Story")]
	    public string introStoryId;

	    public string introStoryLocation;

	    [UnityEngine.HeaderAttribute("Fail Story")]
	    public string failStoryId;

	    public string failStoryLocation;

	    [UnityEngine.HeaderAttribute("Completed")]
	    public string personId;

	    private Explore conditionLocation;

		/// <summary>
		/// The event locations are open only while the event is running.
		/// </summary>
		protected override void UpdateState()
		{
	        base.UpdateState();
	        
			switch (liveEvent.State)
			{
				case LiveEventState.NONE:
	                Blacklist(locations, true);
	                break;
	            case LiveEventState.WAITING: // before start                    
	                Blacklist(locations, true);
	                break;
	            case LiveEventState.ACTIVE:
	                Blacklist(locations, false);
	                break;
	            case LiveEventState.ENDED: // after end
	                Blacklist(locations, true);
	                break;
			}

			// Here the view is refreshed before it receives this trigger.
			Game.ExploreView.Refresh();
			Game.ExploreView.SetLiveEvent(this);
		}

		public override bool HasConditions ()
		{
	        if (conditionLocation == null)
	        {
	            // If the meadow is not found, the field stays null and the lookup repeats on the
	            // next call.
	            conditionLocation = Collection.GetObject<Explore>("explore_meadow");
	        }

	        return conditionLocation != null && conditionLocation.Discover.Amount.IsFull();
		}	
		
		public override void OnEventActive()
		{
			base.OnEventActive();
		}

		public override void OnEventEnded()
		{
			base.OnEventEnded();
	        // Ids that do not resolve to an Explore are skipped. Occupied locations have their
	        // work cancelled before they are locked.
	        foreach (var x in locations)
	        {
	            var e = Collection.GetObject<Explore> (x);
	            if (e != null)
	            {
	                if (e.IsOccupied())
	                {
	                    Work.Cancel(e);
	                }

	                e.Lock();
	            }
	        }
		}

	    public bool HaveUn()
	    {
	        var um = Collection.GetObject<Person>(personId);
	        // The person counts only once found and unsealed; an id with no object means not
	        // complete.
	        return um != null && !um.IsSealed();
	    }
		
		public override bool IsComplete()
		{
	        return HaveUn();
		}
	
		public override bool HasFogOfWar ()
		{
	        // Unlike the other triggers, fog here depends only on completion, not on the
	        // conditions.
	        return !IsComplete();
		}
	}
