/*
 * Winter live event: its locations stay blacklisted until the event is ACTIVE or ENDED. Its
 * conditions count as met once the intro has been seen or "explore_jungle" is fully discovered.
 * The intro story plays at most once, when the event becomes active or ended. A fail story follows
 * only if the event ends with neither the yeti nor the dragon key held. Each reward id creates its
 * story once and is recorded in Settings.Ints, which GetRewards reads back as completion. Every
 * UpdateState pass refreshes ExploreView and hands it this event.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using UnityEngine;
using Object = DriftwoodIsland.Data.Base;

[System.Serializable]
public class WinterLiveEvent : LiveEventTrigger
{
    [Header("Map")]
    public bool showDragon = false;
    public bool showVillage = false;
    
    [Header("Locations")]
    public List<string> locations;

    [Header("rewards")]
    public List<WinterReward> rewards;

    [Header("Intro Story")]
    public string introStoryId;

    public string introStoryLocation;

    [Header("End Story")]
    public string failStoryId;
    public string failStoryLocation;


    [Header("Completed")]
    public string yetiCondition;

    public string dragonCondition;

    /// <summary>
    /// Looked up on first use and then reused.
    /// </summary>
    private Key yetiConditionKey;
    private Key dragonConditionKey;

    private Explore conditionLocation;

    protected override void UpdateState()
    {
        base.UpdateState();
        
        // NONE and WAITING hide the event locations; ACTIVE and ENDED reveal them.
        switch (liveEvent.State)
        {
            case LiveEventState.NONE:
                Blacklist(locations, true);
                break;
            case LiveEventState.WAITING:
                Blacklist(locations, true);
                break;
            case LiveEventState.ACTIVE:
                Blacklist(locations, false);
                break;
            // SwitchState calls this before OnEventEnded, so a player who missed the intro gets it
            // here and SeenOutroStory is already set, which skips the fail story.
            case LiveEventState.ENDED:

                Location introStoryLocationObject = Collection.GetObject<Location>(introStoryLocation);
                if (introStoryLocationObject != null && !liveEvent.SeenIntroStory && HasConditions())
                {
                    Commands.CreateStory(introStoryId, introStoryLocationObject, null, 1);

                    liveEvent.SeenIntroStory = true;
                    liveEvent.SeenOutroStory = true;
                }
                
                Blacklist(locations, false);
                break;
        }

        ExploreView.Refresh();
        ExploreView.SetLiveEvent(this);
    }

    public override void OnEventActive()
    {
        base.OnEventActive();
        
        // Without the jungle condition no story is created.
        if(!HasConditions())
            return;

        Location introStoryLocationObject = Collection.GetObject<Location>(introStoryLocation);
        if (introStoryLocationObject != null && !liveEvent.SeenIntroStory)
        {
            Commands.CreateStory(introStoryId, introStoryLocationObject, null, 1);

            liveEvent.SeenIntroStory = true;
        }
    }

    public override void OnEventEnded()
    {
        base.OnEventEnded();
        
        if(!HasConditions())
            return;

        Location introStoryLocationObject = Collection.GetObject<Location>(introStoryLocation);
        if (introStoryLocationObject != null && !liveEvent.SeenIntroStory)
        {
            Commands.CreateStory(introStoryId, introStoryLocationObject, null, 1);

            liveEvent.SeenIntroStory = true;
            liveEvent.SeenOutroStory = true;
        }

        Location failStoryLocationObject = Collection.GetObject<Location>(failStoryLocation);
        // Fails only when neither key is held and no story has already claimed the outro flag.
        if (failStoryLocationObject != null && !liveEvent.SeenOutroStory && !IsComplete())
        {
            Commands.CreateStory(failStoryId, failStoryLocationObject, null, 1);

            liveEvent.SeenOutroStory = true;
        }
    }
    
    public override bool HasConditions()
    {
        // Once the intro has been seen the event stays available even if discovery later changes.
        if (liveEvent.SeenIntroStory)
            return true;
        
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>("explore_jungle");
        
        return conditionLocation != null && conditionLocation.Discover.Amount.IsFull();
    }

    public string GetConditionsText()
    {
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>("explore_jungle");
        
        return string.Format(Localization.Get(644), conditionLocation.DescriptionInfo.Title);
    }

    public bool HaveYeti()
    {
        if (yetiConditionKey == null)
        {
            yetiConditionKey = Collection.GetObject<Key>(yetiCondition);
        }

        return yetiConditionKey != null && !yetiConditionKey.Amount.IsEmpty();
    }

    public bool HaveDragon()
    {
        if (dragonConditionKey == null)
        {
            dragonConditionKey = Collection.GetObject<Key>(dragonCondition);
        }

        return dragonConditionKey != null && !dragonConditionKey.Amount.IsEmpty();
    }
    
    /// <summary>
    /// Fog shows only while the event is neither running, ended nor complete and its conditions are
    /// unmet.
    /// </summary>
    public override bool HasFogOfWar()
    {
        if (IsActive() || IsComplete())
            return false;

        return !IsComplete() && !HasConditions();
    }

    public override bool IsComplete()
    {
        return HaveYeti() || HaveDragon();
    }

    /// <summary>
    /// Fills completed, unlocked and titleId on each entry and returns them in a new list in the
    /// configured order; completed matches ids that Reward stored in Settings.Ints.
    /// </summary>
    public List<WinterReward> GetRewards()
    {
        List<WinterReward> _rewards = new List<WinterReward>();

        for (int i = 0; i < rewards.Count; i++)
        {
            WinterReward r = rewards[i];
            Location l = Collection.GetObject<Location>(r.locationId);

            r.completed = Collection.GameData.Settings.Ints.ContainsKey(r.rewardId);
            r.unlocked = !l.IsSealed();
            r.titleId = l.DescriptionInfo.TitleId;

            _rewards.Add(r);
        }

        return _rewards;
    }
    
    public override void Reward(string id, DriftwoodIsland.Data.Base origin)
    {
        // Rewards stop once the event has ended, and an id already in Settings.Ints is not granted
        // twice.
        if(liveEvent.State == LiveEventState.ENDED)
            return;
        
        if(Collection.GameData.Settings.Ints.ContainsKey(id))
            return;

        // Prefers the command origin as a Location, or the Location of a Story origin, as the
        // place to create the reward story.
        Location loc = Commands.Origin as Location;
        Story s = Commands.Origin as Story;

        if (s != null)
            loc = s.Location;

        Commands.CreateStory(id, loc, null, 1);
 
        // Value 1 marks the id as granted; only its presence is checked.
        Collection.GameData.Settings.Ints.Add(id, 1);
    }
}
