/*
 * A single dialog that spawns ToastItem entries from the "stats" pool under itself, each showing
 * its text for a given time. The static helpers go through the instance set in Awake. The delayed
 * variant waits in a coroutine hosted by that instance.
 */
using System.Collections;
using PathologicalGames;
using UnityEngine;

namespace DriftwoodIsland
{
    public class ToastView : DialogView
    {
        public static ToastView instance;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            gameObject.SetActive(true);
        }

        public static void AddToastMessage(string TEXT, float DURATION=2.5f)
        {
            // Does nothing if no instance exists yet or the text is null.
            if (instance != null && TEXT != null)
            {
                instance.AddToast(TEXT, DURATION);
            }
        }

        public static void AddToastMessageDelayed(string TEXT, float DELAY, float DURATION=2.5f)
        {
            // Reads instance without a check, so an instance must exist. The message later goes
            // through AddToastMessage's own checks.
            instance.StartCoroutine(DelayedMessage(TEXT, DELAY, DURATION));
        }

        static IEnumerator DelayedMessage(string TEXT, float DELAY, float DURATION=2.5f)
        {
            yield return new WaitForSeconds(DELAY);
            AddToastMessage(TEXT, DURATION);
        }
        
        public void AddToast(string TEXT, float DURATION = 2.5f)
        {
            if (TEXT == null)
                return;
            var item = PoolManager.Pools["stats"].Spawn("ToastItem", transform).GetComponent<ToastItem>();
            // DURATION becomes the item's hold time after its intro animation.
            item.Init(TEXT, DURATION);

        }
    }
}
