/*
 * Opens the event's locations only while the live event is active and plays one-off stories at the
 * event's start and end. Both stories are gated on the swamp explore being fully discovered.
 * OnEventActive plays the intro story, and OnEventEnded plays the fail story only if the intro was
 * seen and the event is incomplete. Completion is judged by whether the labor "labor_mech_2" is
 * unsealed. The swamp and jungle explores are looked up by id on first use and cached in private
 * fields.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

	[System.Serializable]
	public class ChristmasLiveEvent : LiveEventTrigger
	{
		[UnityEngine.HeaderAttribute("Locations")]
		public List<string> locations;

		[UnityEngine.HeaderAttribute("Intro Story")]
		public string introStoryId;
	    public string introStoryLocation;

	    [UnityEngine.HeaderAttribute("End Story")]
		public string failStoryId;	
	    public string failStoryLocation;

	    [UnityEngine.HeaderAttribute("Completed")]
	    private Explore conditionLocation;
	    private Explore displayAfterLocation;

		protected override void UpdateState()
		{
	        base.UpdateState();

			// Every state except ACTIVE blacklists the event locations, so they are reachable only
			// while the event runs.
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

	        // The view gets this trigger before it is refreshed.
	        Game.ExploreView.SetLiveEvent(this);

	        Game.ExploreView.Refresh();
		}

		public override void OnEventActive()
		{
			base.OnEventActive();
	        // Until the swamp is fully discovered, no intro story is created.
	        if (!HasConditions())
	        {
	            return;
	        }

	        var location = Collection.GetObject<Location>(introStoryLocation);
	        // Setting SeenIntroStory right after creating the story keeps the intro from playing
	        // again on later activations of the same event record.
	        if (location != null && !liveEvent.SeenIntroStory)
	        {
	            Commands.CreateStory(introStoryId, location);
	            liveEvent.SeenIntroStory = true;
	        }
		}
		public override void OnEventEnded()
		{
			base.OnEventEnded();
	        if(!HasConditions())
	        {
	            return;
	        }

	        var location = Collection.GetObject<Location>(failStoryLocation);
	        // The fail story needs the intro to have been seen, the outro not yet seen, and the
	        // event incomplete. A completed event only marks the outro as seen, so no fail story
	        // can follow later.
	        if (location != null && !liveEvent.SeenOutroStory && liveEvent.SeenIntroStory && !IsComplete())
	        {
	            Commands.CreateStory(failStoryId, location);
	            liveEvent.SeenOutroStory = true;
	        }
	        else if (IsComplete())
	        {
	            liveEvent.SeenOutroStory = true;
	        }
		}
		
		public override bool IsComplete()
		{
			// Completion is read from a labor object even though the variable is named explore.
			var explore = Collection.GetObject<Labor> ("labor_mech_2");
	        return explore != null && !explore.IsSealed();
		}

		public override bool HasFogOfWar ()
		{
			// Fog of war stays only while the event is incomplete and the swamp is not fully
			// discovered; either one lifts it.
			return !IsComplete() && !HasConditions();
		}

	    public bool DisplayCondition()
	    {
	        // The lookup is cached; if the object is not found, the field stays null and the
	        // lookup runs again on the next call.
	        if (displayAfterLocation == null)
	        {
	            displayAfterLocation = Collection.GetObject<Explore>("explore_jungle");
	        }

	        return displayAfterLocation != null && displayAfterLocation.Discover.Amount.IsFull();
	    }

		public override bool HasConditions ()
		{
	        if (conditionLocation == null)
	        {
	            conditionLocation = Collection.GetObject<Explore>("explore_swamp");
	        }

	        return conditionLocation != null && conditionLocation.Discover.Amount.IsFull();
		}

	    public string GetConditionsText()
	    {
	        if (conditionLocation == null)
	        {
	            conditionLocation = Collection.GetObject<Explore>("explore_swamp");
	        }

	        // Fills the localized format string with the swamp explore's title.
	        return string.Format(Localization.Get(644), conditionLocation.DescriptionInfo.Title);
	    }
	}
