/*
 * Builds a list of pooled views, one per enemy entry in the hunt settings, and shows each entry's
 * kill count under a localized title that gains a running total once any kills exist. Init
 * subscribes to hunt state changes and applies the current state at once. Clear returns the
 * spawned views to the "views" pool and unsubscribes, so Init and Clear are meant to be paired.
 * The collectables list is the only state shared between them: it grows on demand and is reused
 * across state changes.
 */
using System;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Logic = DriftwoodIsland.Logic;
using UnityEngine.Events;

using DriftwoodIsland.Data;

public class CollectionView : DriftwoodIsland.BuildView {

  [SerializeField]
  public RectTransform container;

  [SerializeField]
  private TextMeshProUGUI collectionTitle;

  /// <summary>
  /// Pooled item views, matched to enemy entries by index; only OnStateChange adds to it and only
  /// Clear empties it.
  /// </summary>
  private List<CollectableView> collectables = new List<CollectableView>();

  public override void OnPointerClick(PointerEventData eventData) {
    
  }

  public override void OnPointerDown(PointerEventData eventData) {
    
  }

  public override void Refresh() {
    
  }

  public override void OnModelChange() {
    if(model == null) {
      return;
    }

    Log.log(this, model.Tier.Category);
  }

  protected override void Awake() {
    
  }

  public override void Init() {
    // Subscribing and then applying the current state fills the list right away, without waiting
    // for the next change event.
    HuntManager.onStateChange.AddListener(OnStateChange);
    OnStateChange(HuntManager.GetState());

    // Runs after the first OnStateChange call, so just after Init the title holds only the
    // localized text; later state changes can add the total.
    collectionTitle.text = Localization.Get(11616);
  }

  public override void Clear() {
    // Each view goes back to the shared "views" pool before the list is emptied, so the pool can
    // hand it out again.
    foreach (var collectable in collectables) {
      PoolManager.Pools["views"].Despawn(collectable.transform);
    }
    collectables.Clear();

    HuntManager.onStateChange.RemoveListener(OnStateChange);
  }

  private void OnStateChange(HuntState state) {
    if (state.Settings == null) {
      return;
    }
    if (state.Data == null) {
      return;
    }

    int count = state.Settings.Enemies.Count;
    // Views are only ever added here, so if the enemy list shrinks, the extra views stay spawned
    // with their old content.
    while(collectables.Count < count) {
      var view = PoolManager.Pools["views"].Spawn("CollectableView", container.transform).GetComponent<CollectableView>();
      collectables.Add(view);
    }
    int total = 0;
    for (int i = 0; i < state.Settings.Enemies.Count; i++) {
      var view = collectables[i];
      EnemySpawn enemy = state.Settings.Enemies[i];
      // KillCount is read at the same index as Enemies, so it must have at least as many entries.
      int killCount = state.Data.KillCount[i];
      total += killCount;
      view.SetContent(enemy, killCount);
    }
    // With kills of 3 and 5 the total is 8 and the title becomes the localized text, a colon and
    // the formatted 8; with no kills the title is left unchanged.
    if(total > 0) {
      collectionTitle.text = String.Format("{0}: {1}", Localization.Get(11616), DriftwoodIsland.DisplayUtil.ToString(total, 0, true, false));
    }
  }
}
