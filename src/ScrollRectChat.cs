/*
 * A scroll view that keeps following new content at the bottom until the user drags; releasing in
 * the lower half resumes following.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ScrollRectChat : ScrollRect {

	public bool scrollToBottom = true;

	public override void OnBeginDrag(PointerEventData eventData) {
		base.OnBeginDrag (eventData);
		this.scrollToBottom = false;
		this.DOKill (false);
	}

	public override void OnEndDrag(PointerEventData eventData) {
		base.OnEndDrag (eventData);
		this.scrollToBottom = this.verticalNormalizedPosition <= 0.5f;
	}

	public void MoveToBottom() {
		this.DOKill (false);
		this.scrollToBottom = true;
		this.velocity = Vector2.zero;
		this.verticalNormalizedPosition = 0f;
	}

	public void ScrollToBottom(float DURATION = 0.55f) {
		if (!this.scrollToBottom) {
			return;
		}
		this.DOKill (false);
		// Tweens to 0, the bottom, with an overshooting ease; the DOKill before it stops any
		// earlier scroll tween.
		this.DOVerticalNormalizedPos (0, DURATION, false).SetEase (Ease.OutBack);
	}

}
