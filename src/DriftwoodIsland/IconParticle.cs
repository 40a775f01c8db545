/*
 * A pooled UI sprite that eases from a start point to a target with Vector2.SmoothDamp, then hides
 * and returns to the pool. Spawn takes it from the "views" pool, sets the backing image and calls
 * Init, which resets all per-use state because the object is reused. LateUpdate runs two phases.
 * Before arrival, delay keeps the sprite hidden before it moves. After arrival, ended is set and
 * delay is reused as a 2-second countdown before despawning.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using OblaVan;

namespace DriftwoodIsland
{
    public class IconParticle : BasicView
    {
        [SerializeField] private Image image;
        [SerializeField] private Image back;
        /// <summary>
        /// speed is the SmoothDamp velocity: seeded by the caller and updated by reference each
        /// frame.
        /// </summary>
        private Vector2 target, speed;
        private float stepTime, delay;
        private bool ended;
	
        protected RectTransform rectTransform;
	
        protected override void Awake()
        {
            rectTransform = transform as RectTransform;
            base.Awake();
        }
	
        public static void Spawn(RectTransform container, Sprite icon, Vector2 source, Vector2 target, Vector2 speed, float delay, bool useBack)
        {

            var item = PoolManager.Pools["views"].Spawn("IconParticle", container)
                .GetComponent<IconParticle>();
            item.back.gameObject.SetActive(useBack);
            item.Init(icon, source, target, speed, delay);
        }
	
        public void Init(Sprite icon, Vector2 source, Vector2 target, Vector2 speed, float delay)
        {
            this.delay = delay;
            rectTransform.position = source;
            this.target = target;
            this.speed = speed;
            image.sprite = icon;
            DisplayUtil.SetNativeSizeFromSprite(image, image.sprite);
            // The smooth time starts at 1 second and shrinks each frame in LateUpdate.
            stepTime = 1;
            // The sprite stays invisible while there is still delay to wait out.
            image.enabled = delay <=  0;
            back.enabled = delay <=  0;
            rectTransform.localRotation = Quaternion.identity;
            rectTransform.localScale = Vector3.one;
            ended = false;
        }

        private void LateUpdate()
        {
            if (ended)
            {
                if (delay > 0)
                {
                    delay -= Time.deltaTime;
                    if (delay <= 0)
                    {
                        Despawn();
                    }
                }
            }
            else
            {
                if (delay > 0)
                {
                    delay -= Time.deltaTime;
                    if (delay <= 0)
                    {
                        image.enabled = true;
                        back.enabled = true;
                    }

                    return;
                }

                // Cutting the smooth time by 7% per frame makes the approach speed up; after ten
                // frames it is about 0.48. Because the cut happens per frame, the speed-up depends
                // on frame rate.
                stepTime *= .93f;

                var image_p = Vector2.SmoothDamp(rectTransform.position, target, ref speed, stepTime,
                    Mathf.Infinity, Time.deltaTime);

                rectTransform.position = image_p;
			
                // Counts as arrived within about 1.73 units of the target, since the squared
                // distance is compared with 3.
                if ((image_p - target).sqrMagnitude < 3)
                {
                    ended = true;
                    image.enabled = false;
                    back.enabled = false;
                    // delay is reused here as the wait before despawning.
                    delay = 2f;
                }
		
            }
        }
        void Despawn()
        {
            // Despawns only while the pool still counts this object as spawned.
            if (PoolManager.Pools["views"].IsSpawned(this.transform))
            {
                PoolManager.Pools["views"].Despawn(rectTransform);
            }
        }
    }
}
