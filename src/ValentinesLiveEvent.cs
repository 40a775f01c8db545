/*
 * Opens the event's locations only while the live event is active and plays one-off stories at the
 * event's start and end. Both stories are gated on the cavern explore being fully discovered. The
 * intro plays once on activation, and the fail story plays on end only if the intro was seen and
 * the event is incomplete. Completion means the spring of life explore is unsealed. Fog of war
 * depends on completion and on the palms explore being fully discovered. The cavern and palms
 * explores are looked up by id on first use and cached.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

	[System.Serializable]
	public class ValentinesLiveEvent : LiveEventTrigger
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

			// Every state except ACTIVE blacklists the event locations.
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
	        // Until the cavern is fully discovered, no intro story is created.
	        if (!HasConditions())
	        {
	            return;
	        }

	        var location = Collection.GetObject<Location>(introStoryLocation);
	        // Marking the intro as seen right after creating it keeps it from repeating on later
	        // activations.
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
	        // The fail story needs the intro seen, the outro unseen and the event incomplete. A
	        // completed event just marks the outro as seen, so no fail story follows.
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
			// Completion is reached once this explore is found and unsealed.
			var explore = Collection.GetObject<Explore> ("explore_spring_of_life");
			return explore != null && !explore.IsSealed();
		}

		public override bool HasFogOfWar ()
		{
			// Fog lifts once the event is complete or the palms explore is fully discovered.
			return !IsComplete() && !DisplayCondition();
		}

	    public bool DisplayCondition()
	    {
	        if (displayAfterLocation == null)
	        {
	            // If the palms explore is not found, the field stays null and the lookup repeats
	            // on the next call.
	            displayAfterLocation = Collection.GetObject<Explore>("explore_palms");
	        }

	        return displayAfterLocation != null && displayAfterLocation.Discover.Amount.IsFull();
	    }

		public override bool HasConditions ()
		{
	        if (conditionLocation == null)
	        {
	            // This field is shared with GetConditionsText, so whichever runs first fills it.
	            conditionLocation = Collection.GetObject<Explore>("explore_cavern");
	        }

	        return conditionLocation != null && conditionLocation.Discover.Amount.IsFull();
		}

	    public string GetConditionsText()
	    {
	        if (conditionLocation == null)
	        {
	            conditionLocation = Collection.GetObject<Explore>("explore_cavern");
	        }

	        // Fills the localized format string with the cavern explore's title.
	        return string.Format(Localization.Get(644), conditionLocation.DescriptionInfo.Title);
	    }
	}
