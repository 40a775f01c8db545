/*
 * Animates a displayed stat from its previous Change to a newly assigned one with a DOTween tween,
 * exposing the interpolated Current, Min and Max plus Progress. The Change setter decides whether
 * to snap, restart or start a tween. Each tween step runs UpdateValues, which recomputes the
 * values and calls onUpdate. OnComplete clears the tween so the next change starts a new one.
 */
using UnityEngine.Events;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using DriftwoodIsland.Data;
using PathologicalGames;
using OblaVan;

namespace DriftwoodIsland {

	public class StatAnimator : BasicView { 
	 
		public UnityAction onUpdate;

		public float duration = 0.5f;

		public float Current { get { return this.currentChange.current; } }

		public float Min { get { return this.currentChange.min; } }

		public float Max { get { return this.currentChange.max; } }

		Change prevChange = new Change();

		Change nextChange = new Change();

		Change currentChange = new Change();

		Tweener timerTween;

		Coroutine delayCoroutine;

		float delay;

		public float progress;

		public float Progress { get { 
				return this.progress;
			}
		}

		private float lerp;

		/// <summary>
		/// A current of -1 in both prev and next marks that nothing has been assigned yet, so the
		/// first Change snaps instead of animating.
		/// </summary>
		protected override void Awake () {
			this.prevChange.current = -1f;
			this.nextChange.current = -1f;
		}
			
		/// <summary>
		/// With a tween running, the delay pauses it via a coroutine and then plays it; otherwise
		/// the delay is stored for the next tween's SetDelay.
		/// </summary>
		public float Delay { set {
				this.delay = value;
				if (this.timerTween != null) {
					if (this.delayCoroutine != null) {
						StopCoroutine (this.delayCoroutine);
						this.delayCoroutine = null;
					}
					this.delayCoroutine = StartCoroutine (this.DelayCoroutine (this.delay, this.timerTween));
					this.delay = 0;
				}
			}
		}

		public IEnumerator DelayCoroutine(float delay, Tweener t) {
			t.Pause ();
			yield return new WaitForSeconds (delay);
			t.Play ();
		}

		public Change Change { set { 
				if ((Mathf.Approximately (prevChange.current, -1f)) && 
					(Mathf.Approximately (nextChange.current, -1f))) {
					this.prevChange = this.nextChange = value;
					this.lerp = 1f;
					this.UpdateValues ();
					return;
                }

				// The assignment is ignored only when min, current and max all match the displayed
				// values and the previous current differs from the new one.
				if (!Mathf.Approximately (Mathf.Abs(currentChange.min - value.min), 0f) ||
					!Mathf.Approximately(Mathf.Abs(currentChange.current - value.current), 0f) ||
					!Mathf.Approximately(Mathf.Abs(currentChange.max - value.max), 0f) 
					|| Mathf.Approximately (Mathf.Abs (prevChange.current - value.current), 0f)) {
					
					this.prevChange = currentChange;
					this.nextChange = value;
					// The target current is floored, so 7.8 animates toward 7.
					this.nextChange.current = Mathf.Floor (this.nextChange.current);
				} else {
					return;
				}

				// A running tween is rewound from 0 to 1, so it now blends from the snapshot just
				// stored in prevChange to the new target.
				if ((this.timerTween != null) && 
					(!this.timerTween.IsComplete())) {
					this.lerp = 0f;
					this.timerTween.ChangeValues (0f, 1f, duration) ;
					return;
				} 

				this.lerp = 0;
				this.UpdateValues ();
				this.timerTween = DOTween.To (() => lerp, x => lerp = x, 1f, duration)
					.OnUpdate (this.UpdateValues).OnComplete(this.OnComplete)
					.SetDelay (this.delay);
				this.delay = 0;
			}
		}

		private void OnComplete() {
			this.lerp = 1f;
			this.timerTween.Kill (false);
			this.timerTween = null;
			this.UpdateValues ();
		}

		private void UpdateValues() {
			this.currentChange.current = Mathf.Lerp (this.prevChange.current, this.nextChange.current, this.lerp);
			this.currentChange.min = Mathf.Lerp (this.prevChange.min, this.nextChange.min, this.lerp);
			this.currentChange.max = Mathf.Lerp (this.prevChange.max, this.nextChange.max, this.lerp);

			if (Mathf.Approximately (this.currentChange.max, 0f) && 
				Mathf.Approximately (this.currentChange.min, 0f)) {
				this.progress = 1f;
			} else {
				// Example: min 0, max 100 and current 25 give 0.25; when min and max are both zero
				// this would divide by zero, so progress is pinned to 1.
				this.progress = (this.currentChange.current - this.currentChange.min) / (this.currentChange.max - this.currentChange.min);
			}

			if (Mathf.Approximately (this.lerp, 1f)) {
				this.prevChange = this.currentChange;
			}

			if (onUpdate != null) {
				onUpdate.Invoke ();
			}
		}

	}
}
