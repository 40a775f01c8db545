/*
 * Refreshes a labor view for a bird cage. It swaps the normal and selected backgrounds and icon
 * shadows, and shows the people panel only when the assignment has people. It keeps one person
 * slot stat whose text and model follow the first assigned person. The slot is created on the
 * first Refresh from the changeable stats, and Clear drops it so that the next Refresh makes a new
 * one.
 */
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class BirdCageView : LaborView
    {
        PersonSlotStatView slot;

        public override void Refresh()
        {
            // Locked cages and views without a model keep their current visuals.
            if (model == null) return;

            if (model.IsLocked()) return;
            
            if (selected)
            {
                if (backNormal.gameObject.activeSelf)
                    backNormal.gameObject.SetActive(false);
                if (!backSelected.gameObject.activeSelf)
                    backSelected.gameObject.SetActive(true);
            }
            else
            {
                if (!backNormal.gameObject.activeSelf)
                    backNormal.gameObject.SetActive(true);
                if (backSelected.gameObject.activeSelf)
                    backSelected.gameObject.SetActive(false);
            }

            // The people panel is hidden when the assignment is missing or empty and shown when it
            // has at least one person; the activeSelf checks skip SetActive calls that would
            // change nothing.
            if (people.gameObject.activeSelf && (model.Assignment == null || model.Assignment.People == null || model.Assignment.People.Count == 0))
            {
                people.gameObject.SetActive(false);
            }
            else
            {
                if (!people.gameObject.activeSelf && model.Assignment != null && model.Assignment.People != null && model.Assignment.People.Count > 0)
                {
                    people.gameObject.SetActive(true);
                }
            }

            if (slot == null)
            {
                // Init must have run first, because changableStats is created there.
                slot = changableStats.Add<PersonSlotStatView>();
            }

            if (model.Assignment != null && model.Assignment.People != null && model.Assignment.People.Count > 0)
            {
                // Shows the count over the limit, so two people with a limit of 3 read "2/3".
                slot.OverrideText = model.Assignment.People.Count.ToString() + "/" + model.Limit;
                slot.Model = model.Assignment.People[0];
                // Unsubscribing before subscribing keeps exactly one Remove handler across
                // repeated refreshes.
                slot.onClick -= Remove;
                slot.onClick += Remove;
            }
            else
            {
                slot.Model = null;
                slot.onClick -= Remove;
            }

            if (selected)
            {
                iconShadowActive.enabled = true;
                iconShadowNormal.enabled = false;

                if (!backSelected.gameObject.activeSelf)
                    backSelected.gameObject.SetActive(true);
                if (backNormal.gameObject.activeSelf)
                    backNormal.gameObject.SetActive(false);
            }
            else
            {
                iconShadowActive.enabled = false;
                iconShadowNormal.enabled = true;

                if (backSelected.gameObject.activeSelf)
                    backSelected.gameObject.SetActive(false);
                if (!backNormal.gameObject.activeSelf)
                    backNormal.gameObject.SetActive(true);
            }
        }

        public override void Clear()
        {
            if (slot != null)
            {
                slot = null;
            }

            base.Clear();
        }
    }
}
