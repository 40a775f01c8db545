/*
 * Spawns pooled speech bubbles over target transforms and tracks the open ones. Bubbles report
 * back through OnBubbleRemove when they close on their own, and RemoveAllBubbles despawns every
 * tracked bubble at once.
 */
using PathologicalGames;
using System.Collections.Generic;

namespace OblaVan
{
	public class BubbleManagerView : BasicView
	{
		public List<SpeechBubble> bubbles = new List<SpeechBubble>();

		public void AddBubble(string text, UnityEngine.Transform target)
        {
			SpeechBubble bubble = PoolManager.Pools["views"].Spawn("SpeechBubble", transform).GetComponent<SpeechBubble>();
            bubble.manager = this;
			bubble.Text = text;
			bubble.Target = target.transform as UnityEngine.RectTransform;

			bubbles.Add(bubble);

            bubble.Open(0.3f);
		}

		public void OnBubbleRemove(SpeechBubble bubble)
        {
			// A bubble that is not in the list is ignored.
			if (bubbles.Contains(bubble)) { bubbles.Remove(bubble); }
		}

		public void RemoveAllBubbles()
        {
			for (int i = 0; i < bubbles.Count; i++)
            {
                bubbles[i].Remove();
            }
			bubbles.Clear();
        }
	}
}
