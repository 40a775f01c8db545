/*
 * Countdown stat showing the remaining time as text and as a bar whose right anchor shrinks toward
 * zero. It can also scroll a boosted overlay texture every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;

namespace DriftwoodIsland {
	public class TimeStatView : StatView {
		[SerializeField]
		protected RawImage boostedImage;
		[SerializeField]
		protected float speed = 1.5f;
		protected System.TimeSpan remaining, duration;
		[SerializeField]
		private bool boost;
		#region Public Accessors
		/// <summary> Can use time boost </summary>
		public bool Boost {
			get { return boost; }
			set {
				// Toggles the overlay only on an actual change. boostedImage must be assigned for
				// this setter.
				if(value == boost) return;
				boost = value;
				if(boost != boostedImage.gameObject.activeSelf)
					boostedImage.gameObject.SetActive(boost);
            }
		}
        #endregion
        public void SetTime(System.TimeSpan COUNTDOWN, System.TimeSpan DURATION, bool boosted = false) {
            remaining = COUNTDOWN;
            duration = DURATION;

			// A zero countdown counts as not started, so the full duration is shown instead.
			if(remaining == System.TimeSpan.Zero)
				remaining = duration;
            statText.text = DisplayUtil.ToString(remaining, false, true);

            boost = boosted;
            if(boostedImage != null) {
                if(boost != boostedImage.gameObject.activeSelf)
                    boostedImage.gameObject.SetActive(boost);
            }
            Refresh();
		}

		/// <summary>
		/// Skips equal values. When no duration has been set yet, the first countdown becomes the
		/// duration, so the bar starts full.
		/// </summary>
		public System.TimeSpan Countdown { set { if(remaining == value) return; remaining = value; statText.text = DisplayUtil.ToString(remaining, false, true); if(duration == System.TimeSpan.Zero) duration = remaining; Refresh(); } }
        public System.TimeSpan Duration { set { duration = value; if(remaining == System.TimeSpan.Zero) { remaining = duration; statText.text = DisplayUtil.ToString(remaining, false, true); } Refresh(); } }

		[SerializeField]
		private float dtSpeed = 0.07f;
		private float dt = 1;
		private float distance = 100;

		/// <summary> Refresh view information </summary>
		public override void Refresh() {
			// The bar fill is remaining divided by total: 30 s of 120 s gives 0.25. With a zero
			// duration the ratio is infinite and clamps to 1.
			double gauge = (remaining.TotalSeconds > 0) ? ( remaining.TotalSeconds / duration.TotalSeconds ) : 0;
			fullImage.rectTransform.anchorMax = new Vector2(Mathf.Clamp((float)gauge, 0, 1), fullImage.rectTransform.anchorMax.y);
		}
		/// <summary> Update view </summary>
		private void Update() {

            if(!boost) return;

            // Advances the phase by dtSpeed each frame and wraps it at distance: 99.96 becomes
            // 0.03.
            dt = (dt + distance + dtSpeed) % distance;
			float speedDT = dt * speed;
			
			// Only the fractional part of the scaled phase is kept, and the U offset moves from 1
			// toward 0.
			speedDT = speedDT % 1;

			//Update UV
			Rect uv = new Rect(1 - speedDT, 0, boostedImage.rectTransform.rect.width / boostedImage.texture.width, boostedImage.rectTransform.rect.height / boostedImage.texture.height);
			boostedImage.uvRect = uv;
		}
	}
}
