/*
 * Runs animation coroutines one after another through a single static queue, with the
 * AnimationSequence instance that most recently ran Awake as the host for StartCoroutine. Callers
 * enqueue work through Add, AnimateIcon or Wait. The first enqueue on an idle queue starts
 * AnimateQueue, which drains the entries in order and clears activeCoroutine once the queue is
 * empty, so the next Add starts it again. AnimateIcon scatters pooled IconParticle sprites from
 * one rect to another along curves that bow toward this view's centre. An instance must have run
 * Awake before any of these calls, because they all go through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using PathologicalGames;
using DG.Tweening;
using UnityEngine;
using OblaVan;
using Object = UnityEngine.Object;

namespace DriftwoodIsland
{
    public class AnimationSequence : MonoBehaviour
    {
        /// <summary>
        /// Non-null while AnimateQueue is draining; Add checks it so only one drain loop runs at a
        /// time.
        /// </summary>
        static Coroutine activeCoroutine = null;
        /// <summary>
        /// Static, so queued entries are shared by every instance and outlive the host object.
        /// </summary>
        static Queue<IEnumerator> queue = new Queue<IEnumerator>();
        private RectTransform rectTransfom;

        static AnimationSequence instance;
        public static AnimationSequence Instance
        {
            get { return instance; }
        }
        private void Awake()
        {
            rectTransfom = transform as RectTransform;
            instance = this;
        }

        /// <summary>
        /// A coroutine stops when its host is destroyed, so clearing the flag here lets the next
        /// Add start a new loop on a new instance. The check ensures that destroying an older host
        /// leaves the current loop's flag alone.
        /// </summary>
        private void OnDestroy()
        {
            if (instance == this)
                activeCoroutine = null;
        }

        public static void AnimateIcon(object obj, RectTransform from, RectTransform to, int amount = 1, float duration = 1f, float delay = 0f, bool isResource = true)
        {
            Add(AnimateIcons(obj, from, to, amount, duration, delay, isResource));
        }
        
        static IEnumerator AnimateIcons(object obj, RectTransform from, RectTransform to, int amount, float duration, float delay, bool isResource)
        {
            // Waiting for the end of the frame means the positions of from and to are read after
            // this frame's updates.
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(delay);

            int k = amount;
            float itemDelay = 0;

            // Moving from one point toward the other by half their distance gives the midpoint of
            // the segment.
            Vector2 midpoint = Vector3.MoveTowards(from.position,to.position,Vector2.Distance(from.position, to.position)/2);
            // Points from that midpoint toward this view's centre and is scaled to half its
            // height. For example, a height of 800 gives an offset 400 long.
            Vector2 direction = (Vector2) instance.rectTransfom.position - midpoint;
            direction = direction.normalized;
            direction *= instance.rectTransfom.rect.height / 2;
                
            while (k-- > 0)
            {
                // The delay adds up across particles: each one starts 0.001 to 0.1 seconds after
                // the previous one, so three particles might get 0.05, 0.12 and 0.15.
                itemDelay += UnityEngine.Random.Range(0.001f, 0.1f);
                // Rotating by up to 60 degrees either way and stretching by 1 to 1.5 varies each
                // curve. Spawn receives this vector as the particle's starting SmoothDamp
                // velocity.
                Vector2 throughPoint = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60f, 60f)) * direction * UnityEngine.Random.Range(1f,1.5f);
                // The backing image is shown only for non-resource icons.
                IconParticle.Spawn(Instance.rectTransfom, Collection.GetIcon(obj), from.position, to.position, throughPoint, itemDelay, !isResource);
            }

            // The queue stays blocked for duration after spawning, whether or not the particles
            // have arrived; each particle moves on its own.
            yield return new WaitForSeconds(duration);
        }

        public static void Wait(float duration)
        {
            Add(WaitEnumerator(duration));
        }
        static IEnumerator WaitEnumerator(float duration)
        {
            yield return new WaitForSeconds(duration);
        }
	    
        static IEnumerator AnimatePath(Base obj, Vector2 from, Vector2 to, float duration, float delay, bool isResource)
        {
            yield return new WaitForSeconds(delay);
            var iconView = PoolManager.Pools["views"]
                .Spawn(isResource ? "IconView" : "IconBoxView", instance.rectTransfom).GetComponent<IconView>();
            iconView.Sprite = Collection.GetIcon(obj);
            iconView.transform.position = from;
            yield return null;
            var through = new Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50));
            iconView.transform.DOPath(new Vector3[]{ from, through, to }, duration, PathType.CatmullRom, PathMode.TopDown2D,
                10, Color.red).SetEase(Ease.InOutQuad);
            yield return new WaitForSeconds(duration);
            AudioController.Play("resource_add");
            PoolManager.Pools["views"].Despawn(iconView.transform);
            yield return null;
        }

        public static void Add(List<IEnumerator> enumerators)
        {
            for(int i = 0; i < enumerators.Count; i++)
                Add(enumerators[i]);
        }
	    
        public static void Add(IEnumerator enumerator)
        {
            queue.Enqueue(enumerator);
            if (activeCoroutine == null)
            {
                activeCoroutine = Instance.StartCoroutine(AnimateQueue());
            }
        }

        static IEnumerator AnimateQueue()
        {
            while (queue.Count > 0)
            {
                // Yielding on the nested coroutine runs each enqueued enumerator to its end before
                // the next one is dequeued.
                yield return Instance.StartCoroutine(queue.Dequeue());
            }

            activeCoroutine = null;
            yield return null;
        }
    }
}
