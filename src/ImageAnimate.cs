/*
 * Plays a sprite sequence on a UI Image by swapping its overrideSprite from a coroutine. Init
 * supplies the frames and shows the first one. Play sets direction, loop mode, delays and speed,
 * then rewinds and starts Animate. Animate steps Frame once per wait interval until playing turns
 * false. End clears the delays, stops playback and fires the completion callback once, while Stop
 * cancels without firing it. Destroy drops the frames and stops all coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageAnimate : UIBehaviour {
    public enum ImageAnimatePlayDirection {
        FORWARD, REVERSE
    };
    public enum ImageAnimatePlayLoop {
        NONE, LOOP, YOYO, YOYO_ONCE
    };    

    [SerializeField] private Image image = null;
    private Sprite[] sprites = null;
    private int frame = 0;
    private Coroutine coroutine = null;
    private bool playing = false;
    private ImageAnimatePlayDirection playDirection;
    private ImageAnimatePlayLoop playLoop;
    private UnityEngine.Events.UnityAction callback = null;
    private int fps = 20;
    private WaitForSeconds delayStart = null;
    private WaitForSeconds delayLoop = null;
    /// <summary>
    /// Frame interval used by Animate; the Fps setter replaces it.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(0.033333335f);

    public void Init(Sprite[] sprites) {
        this.sprites = sprites;
        // Goes through the Frame setter, which does nothing when the array is null or empty.
        Frame = 0;
        image.SetNativeSize();
    }

    public int FrameCount {
        get { return sprites == null ? 0 : sprites.Length; }
    }
    
    public int Frame {
        get { return frame; }
        set {
            if ((sprites == null) || sprites.Length == 0) {
                return;
            }
            // Out-of-range values are clamped, so 7 with 5 sprites shows frame 4.
            frame = Mathf.Clamp(value, 0, sprites.Length - 1);
            image.overrideSprite = sprites[frame];
        }
    }

    public int Fps {
        get { return fps; }
        set {
            if (fps == value) {
                return;
            }
            // Clamped to 1..60, so the interval stays between 1/60 s and 1 s; for example, 120
            // becomes 60.
            fps = Mathf.Clamp(value, 1, 60);
            wait = new WaitForSeconds(1f / fps);
        }
    }

    public void Play(ImageAnimatePlayDirection direction = ImageAnimatePlayDirection.FORWARD, ImageAnimatePlayLoop loop = ImageAnimatePlayLoop.NONE, UnityEngine.Events.UnityAction callback = null, float delayStart = 0f, float delayLoop = 0f, int fps = 30) {
        if (sprites == null) {
            return;
        }
        this.Fps = fps;
        // Non-positive delays are stored as null, so Animate skips those yields.
        this.delayStart = delayStart > 0f ? new WaitForSeconds(delayStart) : null;
        this.delayLoop = delayLoop > 0f ? new WaitForSeconds(delayLoop) : null;
        playDirection = direction;
        playLoop = loop;
        // Stop runs after playDirection is set, so the rewind lands on the last frame for REVERSE
        // and the first for FORWARD. Stop also clears the callback, which is why the new callback
        // is assigned afterwards.
        Stop(true);
        this.callback = callback;
        // A coroutine cannot run on an inactive object, so playback finishes at once and the
        // callback fires immediately.
        if (gameObject.activeInHierarchy) {
            coroutine = StartCoroutine(Animate());
            playing = true;
        } else {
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
            Frame = playDirection == ImageAnimatePlayDirection.REVERSE ? FrameCount - 1 : 0;
        }
    }

    IEnumerator Animate() {
        // Local step direction; the YOYO modes flip it without changing playDirection.
        int playDir = playDirection == ImageAnimatePlayDirection.REVERSE ? -1 : 1;
        int frameNext = Frame;
        
        if (delayStart != null) {
            yield return delayStart;
        }
        // Each pass waits one interval before stepping, so the starting frame stays on screen for
        // a full interval.
        do {
            yield return wait;
            frameNext = Frame + playDir;
            // Stepping past either end hands control to the loop mode.
            if (frameNext >= sprites.Length || frameNext < 0) {
                switch (playLoop) {
                    // End clears playing, so the loop exits after this pass with the edge frame
                    // still shown.
                    case ImageAnimatePlayLoop.NONE:
                        End();
                        break;
                    
                    case ImageAnimatePlayLoop.LOOP:
                        if (delayLoop != null) {
                            yield return delayLoop;
                        }
                        // Jumps back to the starting end after the optional loop delay.
                        Frame = playDirection == ImageAnimatePlayDirection.REVERSE ? sprites.Length - 1 : 0;
                        break;

                    case ImageAnimatePlayLoop.YOYO_ONCE:
                        // Reverses and steps back one frame, then ends once the direction matches
                        // the original again. For example, FORWARD over 3 frames shows 0,1,2,1,0,1
                        // and stops.
                        playDir *= -1;
                        Frame = Mathf.Clamp(Frame + playDir, 0, sprites.Length - 1);
                        if ((playDir == 1 && playDirection == ImageAnimatePlayDirection.FORWARD) || (playDir == -1 && playDirection == ImageAnimatePlayDirection.REVERSE)) {
                            End();
                        }
                        break;

                    case ImageAnimatePlayLoop.YOYO:
                        playDir *= -1;
                        // The loop delay applies only when bouncing back into the original
                        // direction, that is, at the starting end.
                        if (delayLoop != null && ((playDir == 1 && playDirection == ImageAnimatePlayDirection.FORWARD) || (playDir == -1 && playDirection == ImageAnimatePlayDirection.REVERSE))) {
                            yield return delayLoop;
                        }
                        Frame = Mathf.Clamp(Frame + playDir, 0, sprites.Length - 1);
                        break;
                }
            } else {
                Frame = frameNext;
            }
        } while (playing);
        // Cleared so a later Stop does not try to stop a finished coroutine.
        coroutine = null;
    }

    void End() {
        delayStart = null;
        delayLoop = null;
        playing = false;
        // The callback is cleared after it is invoked.
        if (callback != null) {
            callback();
            callback = null;
        }
    }

    public void Destroy() {
        delayStart = null;
        delayLoop = null;
        callback = null;
        StopAllCoroutines();
        coroutine = null;
        // Set directly instead of through the setter, so the image keeps showing its last sprite.
        frame = 0;
        sprites = null;
    }
}
