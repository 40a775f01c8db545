/*
 * Moves a pooled UI image from a source point to a target and then returns it to the "views" pool.
 * Init sets the start, target, initial velocity, an optional start delay and a callback.
 * LateUpdate first waits out the delay with the image hidden, then eases the image toward the
 * target. On arrival it fires the callback, hides the image and reuses the delay field as a
 * 2-second wait before Destroy. Destroy invokes the callback if it has not yet fired, so the
 * caller is notified even when the flight is cut short.
 */
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using UnityEngine.Events;
using DriftwoodIsland;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class CupidParticle : UIBehaviour
{
    [SerializeField]
    private ParticleSystem particles;
    private Image image;
    private Vector2 target;
    private Vector2 speed;
    private float stepTime;
    private float delay;
    private bool ended;
    private UnityAction callback;
    private RectTransform rectTransform;

    protected override void Awake()
    {
        rectTransform = transform as RectTransform;
        image = GetComponent<Image>();
        base.Awake();
    }

    public void Init(Vector2 source, Vector2 target, Vector2 speed, float delay, UnityAction callback)
    {
        this.callback = callback;
        particles.Clear();
        this.delay = delay;
        rectTransform.position = source;
        this.target = target;
        this.speed = speed;
        stepTime = 1;
        image.SetNativeSize();
        DisplayUtil.SetNativeSizeFromSprite(image, image.sprite);
        // A positive delay keeps the image hidden until LateUpdate counts it down.
        image.enabled = delay<=0;
        
        rectTransform.localRotation = Quaternion.identity;
        rectTransform.localScale = Vector3.one;
        ended = false;
        if(particles != null)
        {
            particles.Play();
        }
    }

    private void LateUpdate()
    {
        // After arrival, delay counts down the 2-second wait before the object is despawned.
        if(ended)
        {
            if(delay>0)
            {
                delay -= Time.deltaTime;
                if (delay <= 0)
                {
                    Destroy();
                }
            }            
            return;
        }
        if (delay > 0)
        {
            delay -= Time.deltaTime;
            if(delay<=0)
            {
                image.enabled = true;
            }
            return;
        }
        // The smoothing time shrinks each frame, so the pull toward the target strengthens: after
        // 10 frames it is about 0.48.
        stepTime *= 0.93f;
        Vector2 pos = Vector2.SmoothDamp(rectTransform.position, target, ref speed, stepTime, Mathf.Infinity, Time.deltaTime);
        rectTransform.position = pos;
        // Arrival means squared distance under 3, which is within about 1.73 units.
        if((pos - target).sqrMagnitude < 3)
        {
            if (callback != null)
            {
                callback.Invoke();
            }
            // Clearing the callback keeps Destroy from invoking it a second time.
            callback = null;
            ended = true;
            image.enabled = false;
            delay = 2;
        }
    }

    private void Remove()
    {

    }

    public void Destroy()
    {
        if (callback != null)
        {
            callback.Invoke();
        }
        callback = null;
        particles.Stop();
        PoolManager.Pools["views"].Despawn(transform);
    }
}
