/*
 * Runs the story queue. A coroutine started on enable waits each pass until the game is ready, not
 * saving and has its data loaded. It then either opens the first queued story in one shared
 * StoryReader, or interrupts a hunt story that is being read when its hunt is offline or has
 * changed. The reader's events are wired in Awake to handlers that drive the logbook, the fight
 * view, the garden dialog and the explore and people views.
 */
namespace DriftwoodIsland {

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Data;
  using Logic;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;
  using OblaVan;

  public class StoryManager : BasicView {

    /// <summary>
    /// Single reader used for every story; each of its events is routed to a handler in this class.
    /// </summary>
    [HideInInspector]
    public StoryReader globalStoryReader;

    public static StoryManager instance;

    protected override void Awake() {
      base.Awake();
      globalStoryReader = new StoryReader();
      globalStoryReader.onStart.AddListener(this.OnStart);
      globalStoryReader.onEnd.AddListener(this.OnEnd);
      globalStoryReader.onRead.AddListener(this.OnRead);
      globalStoryReader.onStoryInteraction.AddListener(this.OnStoryInteraction);
      globalStoryReader.onStoryBlock.AddListener(this.OnStoryBlock);
      globalStoryReader.onFightEvent.AddListener(this.OnFight);
      globalStoryReader.onGardenEvent.AddListener(this.OnGarden);
      globalStoryReader.onInterupt.AddListener(this.OnInterupt);
      instance = this;
    }

    /// <summary>
    /// Handle of the running loop, kept so OnEnable can stop the old one and never run two loops at
    /// once.
    /// </summary>
    IEnumerator _update = null;

    /// <summary>
    /// One cached wait object, reused on each pass so the loop yields once per frame without a new
    /// allocation.
    /// </summary>
    WaitForEndOfFrame _wait = new WaitForEndOfFrame();

    private IEnumerator UpdateSeconds() {

      WaitUntil _waitUntilDoneSaving = new WaitUntil(CheckWait);

      while (true) {

        yield return _waitUntilDoneSaving;

        HuntState huntState = HuntManager.GetState();

        // Only read when not reading 
        if (globalStoryReader.IsReading == false && Collection.GetStoryCount() > 0) {
          Log.log(this, "try to read");
          // Takes the head of the queue; a story whose location is blacklisted is removed unread,
          // and the next pass looks at the new head.
          Story story = Collection.GetStories()[0];
          if (story != null) {

            if (story.Location != null && story.Location.IsBlacklisted()) {
              Log.log(this, "removing story");
              Collection.RemoveStory(story.Id);
            } else {
              Log.log(this, story.Id);
              Log.log(this, story.Content);
              Log.log(this, story.Telling);
              globalStoryReader.Open(story);
              globalStoryReader.Start();
            }
          }

        } else if (globalStoryReader.IsReading == true && huntState.Data != null && globalStoryReader.Current.Location != null && globalStoryReader.Current.Location is HuntExplore) {

          // Reached only while a story is being read, the hunt state has data and the story's
          // location is a HuntExplore. The story is interrupted when the hunt is offline, or when
          // the current hunt is a different object from the story's location.
          HuntExplore huntCurrent = HuntManager.GetCurrentHunt();

          if (huntState.Type == HuntStateType.Offline) {
            Log.log(this, "interupting because offline");
            globalStoryReader.Interupt();
          } else if (globalStoryReader.Current.Location != huntCurrent) {
            Log.log(this, "interupting because time is up!");
            globalStoryReader.Interupt();
          }

        }

        yield return _wait;
      }

    }

    /// <summary>
    /// Gate for the loop: while any of these checks fails, no story starts and no interruption is
    /// checked.
    /// </summary>
    private bool CheckWait() {
      return Game.IsSaving == false && Game.IsReady && Collection.IsGameDataLoaded;
    }

    protected override void OnEnable() {

      base.OnEnable();

      // Stops a loop left from an earlier enable before starting a fresh one.
      if (_update != null) {
        StopCoroutine(_update);
        _update = null;
      }

      StartCoroutine(_update = UpdateSeconds());
    }

    /// <summary>
    /// Looks up the enemy from Telling when it is set, otherwise from Content; GetGarden follows
    /// the same rule.
    /// </summary>
    public Enemy GetEnemy(Story story) {
      if (story.Telling != null) {
        return StoryReader.FindEnemy(story.Telling);
      }

      return StoryReader.FindEnemy(story.Content);
    }

    public Garden GetGarden(Story story) {
      if (story.Telling != null) {
        return StoryReader.FindGarden(story.Telling);
      }

      return StoryReader.FindGarden(story.Content);
    }

    private void OnStart(Story story) {
      LogbookView.instance.AddLogStart();
    }

    private void OnStoryBlock(StoryBlock block) {
      LogbookView.instance.AddLog(block, false, globalStoryReader.Current.Location);
    }

    private void OnStoryInteraction(StoryInteraction interaction) {
      LogbookView.instance.AddInteraction(interaction);
    }

    private void OnRead(Story story) {
      LogbookView.instance.Show();
      LogbookView.instance.RemoveChoice();
      AudioController.Play("page_turn");
    }

    private void OnEnd(Story story) {
      // Bring People View back
      Game.ExploreView.Refresh();
      Game.PeopleView.Refresh();
    }

    /// <summary>
    /// Refreshes the explore and people views, takes the logbook and fight view off navigation,
    /// then hides both.
    /// </summary>
    private void OnInterupt(Story story) {
      Log.log(this, "Interupt!");

      Game.ExploreView.Refresh();
      Game.PeopleView.Refresh();

      Game.Navigation.Remove(LogbookView.instance.gameObject);
      Game.Navigation.Remove(FightView.instance.gameObject);

      LogbookView.instance.Hide();
      FightView.instance.Hide();
    }

    private void OnFight(Fight data) {

      FightView.instance.StartFight(data);

      // Hide Logbook
      LogbookView.instance.Hide();
    }

    private void OnGarden(Garden data) {
      // Create Dialog for Garden

      Log.green("Start Garden");

      GardenType gtype = data.Type;
      // Only Winter gardens get a dialog, which replaces the logbook; any other type leaves the
      // screen as it is.
      switch (gtype) {
      case GardenType.Winter:
        LogbookView.instance.Hide();
        DialogGardenWinter.instance.Show(data);
        break;
      default:
        break;
      }
    }

  }
}
