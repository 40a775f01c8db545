/*
 * Cycles a UI Image through a non-empty sprite list at fps frames per second, either looping or
 * stopping on the last frame. Playback starts on enable when autoPlay is set and stops on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FrameAnimation : MonoBehaviour {
	public Image image;
	public List<Sprite> frames;
	public float fps = 12f;
	public bool isLoopable = true;
	public bool autoPlay = true;
	public bool randomStart = true;

	private int currentFrameIndex;

	private IEnumerator anim;

	private void OnEnable() {
		if (randomStart) {
			RandomStart();
		}
	
		if (autoPlay) {
			Play();
		}

		UpdateFrame();
	}

	private void OnDisable() {
		Stop();
	}

	public void RandomStart() {
		currentFrameIndex = Random.Range(0, frames.Count);
	}

	public void Stop() {
		if (anim != null) {
			StopCoroutine(anim);
			anim = null;
		}
	}

	public void Play() {
		if (anim != null) {
			return;
		}

		// The coroutine advances before its first wait, so with a random start of 3 and autoPlay,
		// frame 4 is the first frame shown.
		StartCoroutine(anim = FrameIterator());
	}

	private IEnumerator FrameIterator() {
		while (true) {
			currentFrameIndex++;

			if (isLoopable) {
				currentFrameIndex = currentFrameIndex % frames.Count;
			} else if (currentFrameIndex >= frames.Count) {
				currentFrameIndex = frames.Count - 1;
				yield break;
			}

			UpdateFrame();

			yield return new WaitForSeconds(1 / fps);
		}
	}

	public void UpdateFrame() {
		Sprite frame = frames[currentFrameIndex];
		image.overrideSprite = frame;
	}
}
