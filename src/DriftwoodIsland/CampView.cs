/*
 * Shows camp buildings as pooled item views placed in their slots, listing only builds that are
 * visible, full and not outranked within their tier. Load and Reload take the models from
 * BuildManager, and Reload also loads the camp layout that CreationChecker reads, so Reload has to
 * set camp before any check runs. Add(Build) spawns one view per model from the "views" pool and
 * Remove(Build) clears and despawns it. The view overloads toggle each view's active state and its
 * membership in viewList. Refresh also syncs the steam engine and package with world flags, and
 * SetLiveEvent swaps the main scenery for the halloween scenery.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using Logic = DriftwoodIsland.Logic;

namespace DriftwoodIsland {

  public class CampView : BasicGroupView<Build, CampItemView> {

    public bool AnimateBuildings {
      get {
        return animateBuildings;
      }
      set {
        animateBuildings = value;
      }
    }

    [SerializeField]
    protected RectTransform container;

    [SerializeField]
    private TimeMashineView steamEngine;

    [SerializeField]
    private RewardBottle bottle;

    [SerializeField]
    private RewardButton package;

    private bool animateBuildings;

    private Camp camp;

    [Header("Flavor")]
    [SerializeField]
    private GameObject mainFlavor;

    [SerializeField]
    private GameObject halloweenFlavor;

    public override void Load() {
      base.Load();
      models = BuildManager.instance.Models;
    }

    public override void Reload() {
      models = BuildManager.instance.Models;
      camp = Data.Collection.CookBook.Camp;
    }

    protected override bool CreationChecker(Build model) {
      bool isAllowed = model.Tier.Visible && model.Amount.IsFull();

      if (!isAllowed) {
        return isAllowed;
      }

      List<Slot> slots = null;

      if (isAllowed) {
        // Any other full build in the same tier's slots with a higher level hides this one; for
        // example, if full builds of levels 1 and 2 share a tier, only level 2 is allowed.
        if (camp.Tiers.TryGetValue(model.Tier.Id, out slots)) {
          for (int i = slots.Count - 1; i >= 0; --i) {
            Build build = Collection.GetObject<Build>(slots[i].Id);
            if (build.Amount.IsFull() && build != model && build.Tier.Level > model.Tier.Level) {
              isAllowed = false;
              break;
            }
          }
        }
      }

      return isAllowed;
    }

    protected override bool VisibiltyChecker(Build model) {
      // Visibility follows the same rule as creation.
      return CreationChecker(model);
    }

    public override void Refresh() {
      if (models == null) {
        return;
      }

      base.Refresh();

      // Views spawned by later Add calls copy this flag; views already spawned keep the value they
      // were given.
      AnimateBuildings = true;

      // Both toggles compare before calling SetActive, so an unchanged flag causes no call.
      if (steamEngine.gameObject.activeSelf != Data.Collection.GameData.World.UseSteamEngine) {
        steamEngine.gameObject.SetActive(Data.Collection.GameData.World.UseSteamEngine);
      }

      if (package.gameObject.activeSelf != Data.Collection.GameData.World.UsePackage) {
        package.gameObject.SetActive(Data.Collection.GameData.World.UsePackage);
      }
    }

    public override void Add(Build model) {

      // The dictionary check stops a second view from being spawned for the same model.
      if (!modelToViewDictionary.ContainsKey(model)) {

        if(model.Tier.Visible == false) {
          return;
        }

        // Without a slot no view is made and the model stays out of the dictionary, so a later Add
        // tries again.
        Slot slot = model.GetSlotBySlotId();

        if(slot != null) {
          var listItem = PoolManager.Pools["views"].Spawn(groupViewName, container.transform).GetComponent<CampItemView>();
          listItem.animateBuildings = animateBuildings;
          listItem.Model = model;
          listItem.Slot = slot;
          modelToViewDictionary.Add(model, listItem);
          listItem.name = String.Format("{0}", model.Id);
        }
      }
    }

    public override void Remove(Build model) {
      // The view is cleared before it goes back to the pool, then the mapping is dropped so a
      // later Add can spawn a new one.
      if (modelToViewDictionary.TryGetValue(model, out CampItemView view)) {
        view.Clear();
        PoolManager.Pools["views"].Despawn(view.transform);
        modelToViewDictionary.Remove(model);
      }
    }

    public override void Add(CampItemView view) {
      // The Contains checks make repeated Add or Remove calls for the same view do nothing.
      if (viewList.Contains(view) == false) {
        if (view.gameObject.activeSelf == false) {
          view.gameObject.SetActive(true);
        }
        viewList.Add(view);
        base.Add(view);
      }
    }

    public override void Remove(CampItemView view) {
      if (viewList.Contains(view)) {
        if (view.gameObject.activeSelf) {
          view.gameObject.SetActive(false);
        }
        viewList.Remove(view);
        base.Remove(view);
      }
    }

    public override void Select(Build model) {
    }

    public void SetLiveEvent(string eventId, bool active) {
      // Only the "halloween" event id is handled; other ids are ignored.
      if(eventId == "halloween") {
        // The main scenery ends up shown exactly when the event is inactive, and the halloween
        // scenery when it is active.
        if(mainFlavor.activeSelf == active) {
          mainFlavor.SetActive(!active);
        }
        if(halloweenFlavor.activeSelf != active) {
          halloweenFlavor.SetActive(active);
        }
      }
    }
  }
}
