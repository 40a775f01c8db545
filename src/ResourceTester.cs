/*
 * Test helpers that unlock resources and set their current amount to the maximum or to zero,
 * either for one resource by id or for the whole resource group, and then redraw the resources
 * view.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using UnityEngine;

public class ResourceTester : MonoBehaviour {

    public void Fill(string resourceId) {
        Resource resource = Collection.GetObject<Resource>(resourceId);
        // An unknown id changes nothing, but the view is still refreshed.
        if (resource != null) {
            resource.Unlock();
            resource.Amount.RawCurrent = resource.Amount.Max;
        }
        ResourcesView.Refresh();
    }

    public void EmptyAll() {
        List<Resource> all = Collection.GetGroup<Resource>("resource");
        foreach (Resource resource in all) {
            resource.Unlock();
            resource.Amount.RawCurrent = 0;
        }
        ResourcesView.Refresh();
    }

    public void FillAll() {
        List<Resource> all = Collection.GetGroup<Resource>("resource");
        foreach (Resource resource in all) {
            resource.Unlock();
            resource.Amount.RawCurrent = resource.Amount.Max;
        }
        ResourcesView.Refresh();
    }

}
