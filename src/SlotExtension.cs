/*
 * Links bindable objects to slots on the camp and the map. GetSlotType maps an object's runtime
 * type to a slot type, which picks the dictionary that GetSlotBySlotId and GetSlotByOwnerId
 * search. SetOwner records the link on both the slot and the object, and HasSlot later checks it.
 * GetFreeSlotsAroundTarget lists unowned dynamic map slots near a given slot.
 */
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland.Data;

public static class SlotExtension
{
    public static List<Slot> GetFreeSlotsAroundTarget(this Map map, Slot target, float maxDistance = 100f)
    {
        Vector2 tp = new Vector2(target.PosX, target.PosY);

        List<Slot> results = new List<Slot>();

        foreach (KeyValuePair<int, Slot> item in map.DynamicSlots)
        {
            if (item.Value.Owner != null) continue;

            // Only slots strictly closer than maxDistance count: with the target at (0,0), a slot
            // at (60,80) is exactly 100 away and is left out by the default; a free target itself
            // is included at distance 0.
            float d = Vector2.Distance(new Vector2(item.Value.PosX, item.Value.PosY), tp);

            if (d < maxDistance && item.Value.Owner == null)
            {
                results.Add(item.Value);
            }
        }
        return results;
    }

    /// <summary>
    /// check if the bindable is the owner of a slot
    /// </summary>
    /// <param name="bindable"></param>
    /// <returns></returns>
    public static bool HasSlot(this IBindable bindable)
    {
        // locate the slot
        Slot slot = bindable.GetSlotBySlotId();

        // When the stored SlotId finds no slot, IsOwner gets null and returns false.
        return slot.IsOwner(bindable);
    }

    /// <summary>
    /// Check if this slot free
    /// </summary>
    /// <param name="slot"></param>
    /// <param name="bindable"></param>
    /// <returns></returns>
    public static bool CanOwn(this Slot slot, IBindable bindable)
    {
        // The result depends only on the slot: true when it exists and has no owner.
        if (slot == null) return false;

        if (slot.Owner == null)
            return true;

        return false;
    }

    private static bool IsOwner(this Slot slot, IBindable bindable)
    {
        if (slot == null) return false;

        // Compares by reference, and a null bindable never counts as owner, even of a free slot
        // whose Owner is null.
        return bindable != null && slot.Owner == bindable;
    }

    public static void SetOwner(this Slot slot, IBindable bindable)
    {
        if (slot == null) return;

        // Both sides are set so GetSlotBySlotId finds the slot from the object and IsOwner then
        // confirms it; a null slot leaves both unchanged.
        slot.Owner = bindable;
        bindable.SlotId = slot.SlotId;
    }

    /// <summary>
    /// Find the slot by slot ownerid
    /// </summary>
    /// <param name="bindable"></param>
    /// <returns></returns>
    public static Slot GetSlotByOwnerId(this IBindable bindable)
    {
        SlotType type = bindable.GetSlotType();

        Slot slot = null;

        switch (type)
        {
            case SlotType.Build:
                // Matches each slot's Id against the bindable's Base Id rather than using SlotId;
                // Build searches the camp slots and Explore the map's fixed slots.
                foreach (KeyValuePair<int, Slot> item in Collection.CookBook.Camp.Slots)
                {
                    if (item.Value.Id == (bindable as Base).Id)
                    {
                        slot = item.Value;
                        break;
                    }
                }
                break;

            case SlotType.Explore:
                foreach (KeyValuePair<int, Slot> item in Collection.CookBook.Map.FixedSlots)
                {
                    if (item.Value.Id == (bindable as Base).Id)
                    {
                        slot = item.Value;
                        break;
                    }
                }
                break;

            // FriendExplore and HuntExplore have no search here, so they return null.
            case SlotType.FriendExplore:
                break;

            case SlotType.HuntExplore:
                break;

        }

        return slot;
 
    }

    /// <summary>
    /// find the slot by slot id
    /// </summary>
    /// <param name="bindable"></param>
    /// <returns></returns>
    public static Slot GetSlotBySlotId(this IBindable bindable)
    {
        SlotType type = bindable.GetSlotType();

        Slot slot = null;

        switch (type)
        {
            case SlotType.Build:
                // TryGetValue leaves slot null when SlotId is not a key; the friend and hunt types
                // both use the map's dynamic slots.
                Collection.CookBook.Camp.Slots.TryGetValue(bindable.SlotId, out slot);
                break;

            case SlotType.Explore:
                Collection.CookBook.Map.FixedSlots.TryGetValue(bindable.SlotId, out slot);
                break;

            case SlotType.FriendExplore:
                Collection.CookBook.Map.DynamicSlots.TryGetValue(bindable.SlotId, out slot);
                break;

            case SlotType.HuntExplore:
                Collection.CookBook.Map.DynamicSlots.TryGetValue(bindable.SlotId, out slot);
                break;
        }

        return slot;
    }

    /// <summary>
    /// Base on the bindable, define it's owned slot type
    /// </summary>
    /// <param name="bindable"></param>
    /// <returns></returns>
    public static SlotType GetSlotType(this IBindable bindable)
    {

        // The checks run in order and the first match wins; anything else gets SlotType.None,
        // which no lookup handles, so lookups return null for it.
        var huntExplore = bindable as HuntExplore;
        if (huntExplore != null)
            return SlotType.HuntExplore;

        var friendExplore = bindable as FriendExplore;
        if (friendExplore != null)
            return SlotType.FriendExplore;

        var explore = bindable as Explore;
        if (explore != null)
            return SlotType.Explore;

        var build = bindable as Build;
        if (build != null)
            return SlotType.Build;

        return SlotType.None;
    }
}
