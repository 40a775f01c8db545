/*
 * Test scaffolding that puts the game into a set state and then issues a command.
 * GenerateRandomSearch unlocks resources, takes people and an explore location from Filter
 * queries, and starts a search. A coroutine steps towards upgrading a person whose energy is zero,
 * yielding frames between steps so the views can redraw.
 */
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TestManager : MonoBehaviour {
    #region Variables (Inspector)
    public bool enable;
    #endregion
    #region Methods

    public void GenerateRandomSearch() {
        // Unlock the first random 1000 resources.
        Filter.Init();
        Filter.AddAll("resource", 1000);
        List<Resource> resources = Filter.ToList().ConvertAll(x => x as Resource);
        Filter.Clear();
        foreach (Resource resource in resources) {
            if (resource.IsLocked()) {
                resource.Unlock();
            }
        }
        // Set up the first 3 people in the person list.
        Filter.Init();
        Filter.AddAll("person", 3);
        List<Person> people = Filter.ToList().ConvertAll(x => x as Person);
        Filter.Clear();
        // Set up the first explore location that has a search.
        Explore explore = null;
        // The explore query is rerun on each pass, and only its first result is taken, until that
        // result has a search.
        do {
            Filter.Init();
            Filter.AddAll("explore", 1000);
            explore = Filter.ToList().ConvertAll(x => x as Explore)[0];
            Filter.Clear();
        } while (!explore.HasSearch());
        // Start the search.
        Commands.Search(explore, people);
    }

    #endregion

    #region Methods (MonoBehaviour)
    private IEnumerator Start() {
        if (!enable) { yield break; }
    }

    /// <summary>
    /// Builds the scenario in order: heal enabled; all resources, the camp fire and the rope labor
    /// unlocked; the teen person unlocked; their energy set to zero; then the upgrade to the adult
    /// person.
    /// </summary>
    private IEnumerator TestPersonUpgradeWhileRecovering() {

        Collection.GameData.World.UseHeal = true;

        foreach (Resource res in Collection.GetGroup<Resource>("resource")) {
            res.Unlock();
        }
        ResourcesView.Refresh();

        Build fire = Collection.GetObject<Build>("build_camp_fire");
        fire.Unlock();
        BuildView.Refresh();
        // Each yield of null waits one frame, giving the refreshed views a frame before the next
        // step.
        yield return null;

        Labor laborRope = Collection.GetObject<Labor>("labor_rope_17");
        laborRope.Unlock();
        LaborView.Refresh();
        yield return null;

        yield return null;
        yield return null;
        yield return null;

        Person zoeTeen = Collection.GetObject<Person>("person_zoe_teen");
        Person zoeAdult = Collection.GetObject<Person>("person_zoe");

        zoeTeen.Unlock();
        PeopleView.Refresh();
        yield return null;

        yield return null;
        yield return null;
        yield return null;

        // Energy is set to zero before the upgrade, so the upgrade runs while the person has none.
        zoeTeen.Energy.RawCurrent = 0;
        PeopleView.Refresh();
        RehabView.Refresh();
        yield return null;

        yield return null;
        yield return null;
        yield return null;

        Commands.Upgrade(zoeTeen, zoeAdult);
        PeopleView.Refresh();
        RehabView.Refresh();
        yield return null;

    }

    #endregion
}
