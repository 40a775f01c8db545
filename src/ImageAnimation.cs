/*
 * Plays a sprite sequence on a UI Image by setting overrideSprite from a coroutine. It runs
 * forward or in reverse, once, looping or ping-ponging, with optional start and loop delays. Play
 * configures a run and starts Animate, Stop cancels it, and End marks it finished and fires the
 * one-shot callback. Disabling stops and rewinds, and drops any pending callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;

public class ImageAnimation : UIBehaviour {
	
	public enum PlayDirection {
		FORWARD,
		REVERSE
	}
	
	public enum PlayLoop {
		NONE,
		LOOP,
		YOYO
	}

	[SerializeField] public Image image;
	[SerializeField] Sprite[] sprites;

	[SerializeField][Header("Auto Play")] bool autoPlay;
	[SerializeField] PlayDirection direction;
	[SerializeField] PlayLoop loop;
	[SerializeField] float startDelay;
	[SerializeField] float loopDelay;
	[SerializeField] int playFps;

	int frame;

	/// <summary>
	/// Values are clamped to 1..60 and the per-frame wait is rebuilt, so 30 gives a 1/30 s tick.
	/// </summary>
	public int Fps { get { return fps; } set {
		if (fps == value) {
			return;
		}

		fps = Mathf.Clamp(value, 1, 60);
		wait = new WaitForSeconds(1f / fps);
	} }

	int fps = 20;
	WaitForSeconds wait = new WaitForSeconds(ONE_THIRD);
	const float ONE_THIRD = 1f / 30f;

	Coroutine coroutine;

	bool playing;

	PlayDirection playDirection;
	PlayLoop playLoop;
	WaitForSeconds delayStart;
	WaitForSeconds delayLoop;

	UnityAction callback;

	private void OnEnabled() {
		Frame = 0;

		DriftwoodIsland.DisplayUtil.SetNativeSizeFromSprite(image, image.sprite);
		image.SetNativeSize();
	}

	protected override void OnEnable() {
		if (autoPlay) {
			Play(direction, loop, null, startDelay, loopDelay, playFps);
		}
	}

	protected override void OnDisable() {
		Stop(true);
	}

	public int FrameCount { get { return sprites == null ? 0 : sprites.Length; } }
	/// <summary>
	/// Writes are clamped to the sprite range and shown at once; they are ignored when there are no
	/// sprites.
	/// </summary>
	public int Frame {
		get {
			return frame;
		}
		set {
			if (sprites == null || sprites.Length == 0) {
				return;
			}

			frame = Mathf.Clamp(value, 0, sprites.Length - 1);
			image.overrideSprite = sprites[frame];
		}
	}

	public void Play(PlayDirection direction = PlayDirection.FORWARD, PlayLoop loop = PlayLoop.NONE, UnityAction callback = null, float delayStart = 0, float delayLoop = 0, int fps = 30) {
		if (sprites == null) {
			return;
		}

		Fps = fps;

		this.delayStart = delayStart > 0 ? new WaitForSeconds(delayStart) : null;
		this.delayLoop = delayLoop > 0 ? new WaitForSeconds(delayLoop) : null;

		playDirection = direction;
		playLoop = loop;

		// Stop clears callback, so the new one must be stored after this call; Stop also rewinds
		// to the first frame for the new direction.
		Stop(true);
		this.callback = callback;

		if (gameObject.activeInHierarchy) {
			coroutine = StartCoroutine(Animate());
			playing = true;
		}
		else {
			// An inactive object cannot run the coroutine, so the run ends at once and the
			// callback fires immediately.
			End();
		}
	}

	public void Stop(bool rewind) {
		callback = null;

		if (coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}

		playing = false;

		if (rewind) {
			Frame = playDirection == PlayDirection.REVERSE ? FrameCount - 1 : 0;
		}
	}

	IEnumerator Animate() {
		int playDir = playDirection == PlayDirection.REVERSE ? -1 : 1;

		int frameNext = Frame;

		if (delayStart != null) {
			yield return delayStart;
		}

		do {
			yield return wait;

			frameNext = Frame + playDir;

			if (frameNext >= sprites.Length || frameNext < 0) {
				switch (playLoop) {
					case PlayLoop.NONE:
						End();
						break;
					case PlayLoop.LOOP:
						if (delayLoop != null) {
							yield return delayLoop;
						}
						Frame = playDirection == PlayDirection.REVERSE ? sprites.Length - 1 : 0;
						break;
					// Example with 4 sprites played forward: frames 0, 1, 2, 3, then the step to 4
					// flips playDir and shows 2, down to 0. The step to -1 flips back, waits
					// loopDelay because the direction again matches, and shows 1.
					case PlayLoop.YOYO:
						playDir *= -1;

						if (delayLoop != null && (
							(playDir == 1 && playDirection == PlayDirection.FORWARD)
							|| (playDir == -1 && playDirection == PlayDirection.REVERSE)
						)) {
							yield return delayLoop;
						}

						Frame = Mathf.Clamp(Frame + playDir, 0, sprites.Length - 1);
						break;
				}
			}
			else {
				Frame = frameNext;
			}
			// loop forever until told otherwise
		} while (playing);

		coroutine = null;
	}

	void End() {
		delayStart = null;
		delayLoop = null;
		playing = false;

		if (callback != null) {
			callback();
			callback = null;
		}
	}

	/// <summary>
	/// Clears sprites, so later Play calls return early and Frame writes are ignored.
	/// </summary>
	public void Destroy() {
		delayStart = null;
		delayLoop = null;
		callback = null;

		StopAllCoroutines();
		coroutine = null;

		frame = 0;
		sprites = null;
	}
}
