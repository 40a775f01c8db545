/*
 * Base for tutorial steps. It holds the serialized rule for which action and id a step allows, the
 * hand and message visuals, and analytics data. The Can* methods answer from tutorialAction and
 * tutorialActionId unless a subclass overrides them, and Check reports the subclass end condition.
 * A step's lifecycle runs: OnEnable resets it to hidden, Begin builds a paused hand loop, Show
 * unhides it, and Hide or End tears down tweens, loop and message. Hide does nothing when the step
 * is already hidden, while End always runs.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using UnityEngine;


namespace DriftwoodIsland.Tutorial {
	[System.Serializable]
	public abstract class TutorialPart : MonoBehaviour {
		[Header("Allowed Actions")]
		[SerializeField] public TutorialAction tutorialAction;
		[SerializeField] public string tutorialActionId;

		[Header("Message")] 
		[SerializeField] protected int messageTranslationId = -1;

		[Header("Analitics")] 
		[SerializeField] protected string analyticsType;
		[SerializeField] protected string analyticsDescription;
		[SerializeField] protected int analyticsStep;
		[SerializeField] protected bool analyticsFinal;

		[Header("HandAnimation")]
		[SerializeField] protected RectTransform handTransform;
		[SerializeField] protected Animator handAnimator;
		protected Sequence sequence;
		protected float lerp;
		protected bool hidden = false;
		/// <summary>
		/// Cached hash of the animator's Press parameter, used by both loops and on teardown.
		/// </summary>
		protected int pressHash = Animator.StringToHash("Press");
		protected TutorialMessageItem message;

		[HideInInspector]
		public int tutorialListId;

		/// <summary>
		/// Kills any leftover loop, resets the hand and message, and marks the step hidden so the
		/// next Show passes its guard.
		/// </summary>
		protected virtual void OnEnable() {
			if(sequence != null) {
				sequence.Kill();
			}
			sequence = null;
			if(handTransform != null) {
				handTransform.localScale = Vector3.zero;
			}
			if(handAnimator != null) {
				handAnimator.gameObject.SetActive(false);
			}
			hidden = true;
			ClearMessage();
		}

		protected virtual void OnDisable() {

		}

		protected abstract bool CheckEndCondition();

		public virtual bool MustSelectInGroup(string GROUP) {
			return false;
		}

		public virtual bool CanSelect(string ID) {
			return tutorialAction == TutorialAction.SELECT && tutorialActionId == ID;
		}

		public virtual bool CanOpen(string ID) {
			return tutorialAction == TutorialAction.OPEN && tutorialActionId == ID;
		}

		/// <summary>
		/// A DEPLOY step accepts a null location; otherwise the location id must match.
		/// </summary>
		public virtual bool CanDeploy(Location location, Person person) {
			return tutorialAction == TutorialAction.DEPLOY && (location == null || tutorialActionId == location.Id);
		}

		public virtual bool CanUse(string ID) {
			return false;
		}

        public void ClearMessage() {
            if(message == null) return;
            (message.transform as RectTransform).DOKill();
            message.Remove();
            message = null;
        }

		public void SetMessage(string TEXT) {
            if(message == null) {
                // The message is spawned lazily from the "views" pool under this part and pops in
                // once; later calls only change its text.
                message = PathologicalGames.PoolManager.Pools["views"].Spawn("TutorialMessageItem", transform).GetComponent<TutorialMessageItem>();
                message.transform.localScale = Vector3.zero;
                message.transform.localPosition = new Vector3(0f, 20f, 0f);
                message.transform
                    .DOScale(Vector3.one, 0.4f)
                    .SetEase(Ease.OutBack);
            }
            message.SetText(TEXT);
		}

		public void SetMessageOffset(float Y, float X = 0) {
            if(message == null) return;
            (message.transform as RectTransform).DOKill();
            (message.transform as RectTransform).DOAnchorPos(new Vector2(X, Y), 0.4f);
		}

		/// <summary>
		/// One loop lasts 2 seconds: press for 0.5 s, release, then pause 1.5 s. It repeats forever
		/// and starts paused until a subclass plays it after the hand pops in.
		/// </summary>
		protected void BuildTapSequence() {
			sequence = DOTween.Sequence();
			sequence
				.AppendCallback(() => {
					if(handAnimator.isInitialized)
						handAnimator.SetBool(pressHash, true);
				})
				.AppendInterval(0.5f)
				.AppendCallback(() => {
					if(handAnimator.isInitialized)
						handAnimator.SetBool(pressHash, false);
				})
				.AppendInterval(1.5f)
				.SetLoops(-1);
				sequence.Pause();
		}

		/// <summary>
		/// Each 2.5 second loop does this: press at lerp 0, wait 0.5 s, ease lerp to 0.5 in 0.5 s,
		/// release, move on to 1 in 0.4 s, hold 0.3 s, and return to 0 in 0.8 s. Subclasses read
		/// lerp to place the hand.
		/// </summary>
		protected void BuildDragSequence() {
			sequence = DOTween.Sequence();
			sequence
				.AppendCallback(() => {
					if(handAnimator.isInitialized)
						handAnimator.SetBool(pressHash, true);
					lerp = 0f;
				})
				.AppendInterval(0.5f)
				.Append(DOTween.To(
                    () => lerp, 
                    x => lerp = x, 
                    0.5f, 0.5f).SetEase(Ease.InExpo))
				.AppendCallback(() => {
					if(handAnimator.isInitialized)
						handAnimator.SetBool(pressHash, false);
				})
				.Append(DOTween.To(
                    () => lerp, 
                    x => lerp = x, 
                    1, 0.4f).SetEase(Ease.OutQuad))
				.AppendInterval(0.3f)
				.Append(DOTween.To(
                    () => lerp, 
                    x => lerp = x, 
                    0, 0.8f).SetEase(Ease.InOutQuad))
				.SetLoops(-1);
				sequence.Pause();
		}

		public bool Check() {
			return CheckEndCondition();
		}

		public virtual void Begin() {
			Log.green("Tutorial begin", ToString());
		}

		public virtual void Show() {
			// Only a hidden step unhides; an id of 0 or below shows no base message.
			if(!hidden) return;
			hidden = false;
			if(messageTranslationId > 0) {
				this.SetMessage(Localization.Get(messageTranslationId));
			}
		}

		public virtual void Hide() {
			if(hidden) return;
			ClearMessage();
			hidden = true;
			if(handTransform != null) {
				handTransform.DOKill();
			}
			if(sequence != null) {
				sequence.Kill();
				sequence = null;
				handTransform.localScale = Vector3.zero;
			}
			if(handAnimator != null) {
				handAnimator.SetBool(pressHash, false);
				handAnimator.gameObject.SetActive(false);
			}
		}

		public virtual void End() {
			ClearMessage();
			if(handTransform != null) {
				handTransform.DOKill();
			}
			if(sequence != null) {
				sequence.Kill();
				sequence = null;
				handTransform.localScale = Vector3.zero;
			}
			if(handAnimator != null) {
				handAnimator.SetBool(pressHash, false);
				handAnimator.gameObject.SetActive(false);
			}
		}

		public void SendAnalytics() {
			// Steps with no analytics type send nothing.
			if(string.IsNullOrEmpty(analyticsType)) return;
			AnalyticsManager.TutorialStep(analyticsType, analyticsDescription, analyticsStep, analyticsFinal);
		}
	}
}
