/*
 * Base class for the UI views here, with empty virtual hooks for setup, redraw and teardown;
 * RefreshDelay is a coroutine that waits preDelay seconds, calls Refresh, then waits postDelay
 * seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OblaVan
{
    public class BasicView : UIBehaviour
    {
        public virtual void Init()
        {
        }

        public virtual void Refresh()
        {
        }

        public virtual IEnumerator RefreshDelay(float preDelay = 0f, float postDelay = 0f)
        {
            yield return new WaitForSeconds(preDelay);

            Refresh();

            yield return new WaitForSeconds(postDelay);
        }

        public virtual void Clear()
        {
        }
    }
}
