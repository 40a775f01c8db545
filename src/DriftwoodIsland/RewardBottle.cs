/*
 * Runs the message-in-a-bottle button. It stays hidden until the game is ready and the world
 * enables the bottle. After that, every ten seconds it compares the saved BottleEffect timer and
 * rewarded-video availability with its own Ready and Active flags. When it becomes Ready, it
 * slides in and shows a looping speech bubble and animation; tapping it opens the bottle popup.
 * PlayVideo shows a rewarded ad, and a rewarded callback for this object calls Begin, which saves
 * a timed effect of four active hours followed by eight hours of cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class RewardBottle : UIBehaviour
    {
        [SerializeField]
        private Animator anim;

        [SerializeField]
        private RectTransform bubble;

        private bool active = false;
        public bool Active
        {
            get
            {
                return active;
            }
            
            set
            { 
                active = value; 
                // Turning active on snaps the button back to the hidden x position; this setter
                // never moves it back in.
                if (active)
                {
                    rectTransform.anchoredPosition = new Vector2( hiddenX, rectTransform.anchoredPosition.y );
                }
            }
        }


        private bool ready = false;
        public bool Ready { 
            get
            {
                // The getter folds in ad availability, so Ready is false whenever no video can be
                // shown, even if the stored flag is set.
                return ready && Available;
            } 
            set 
            {
                // Only a change to the stored flag has an effect. The slide-in runs when the
                // combined Ready is true after the change: from x 100 to x -14 over five seconds,
                // with positions snapped to whole units.
                if (value != ready)
                {
                    ready = value;
                    if (Ready)
                    {
                        rectTransform.anchoredPosition = new Vector2( hiddenX, rectTransform.anchoredPosition.y );
                        rectTransform.DOAnchorPosX( shownX, 5f, true );
                    }
                }
            } 
        }

        public bool Available
        {
            get
            {
                bool available = AdsManager.instance != null && AdsManager.instance.IsVideoAvailable;
                return available;
            }
        }

        [SerializeField]
        public bool overrideAvailability = false;

        private TimeSpan activeDuration;
        private TimeSpan cooldownDuration;

        private Sequence bubbleAnim;
        private RectTransform rectTransform;


        /// <summary>
        /// Anchored x positions: shownX is where the button sits in view, hiddenX is where it waits
        /// out of view.
        /// </summary>
        float shownX = -14f;
        float hiddenX = 100f;

        /// <summary>
        /// One cached WaitForSeconds, reused by the CheckVideo loop, sets the ten-second polling
        /// interval.
        /// </summary>
        private WaitForSeconds _wait = new WaitForSeconds(10);
        
        private bool CheckWait()
        {
            return Game.IsReady &&
                   Collection.GameData.World.UseBottle;
        }

        protected override void Awake()
        {
            // Kept hidden until InitCoroutine finds the game ready and the bottle enabled.
            anim.gameObject.SetActive(false);
            bubble.gameObject.SetActive(false);
        }
        
        protected override void Start()
        {
            base.Start();
            StartCoroutine(InitCoroutine());
        }

        private IEnumerator InitCoroutine()
        {
            yield return new WaitUntil(CheckWait);
            anim.gameObject.SetActive(true);
            bubble.gameObject.SetActive(true);
            bubble.localScale = Vector3.zero;
            bubbleAnim = DOTween.Sequence();
            // Each loop lasts 12.7 seconds: a 7 s pause, a 1.3 s elastic pop to full size, 4 s
            // held, then a 0.4 s shrink. SetLoops(-1) repeats it endlessly.
            bubbleAnim.AppendInterval( 7f );
            bubbleAnim.Append( bubble.DOScale( Vector3.one, 1.3f ).SetEase( Ease.OutElastic ) );
            bubbleAnim.AppendInterval( 4f );
            bubbleAnim.Append( bubble.DOScale( Vector3.zero, 0.4f ).SetEase( Ease.InBack ) );
            bubbleAnim.SetLoops( -1 );

            // These are the active and cooldown lengths that Begin writes into the timed effect.
            activeDuration = new TimeSpan(4, 0, 0);
            cooldownDuration = new TimeSpan(8, 0, 0);

            Active = active;
            Ready = ready;
            rectTransform = transform as RectTransform;
            StartCoroutine( CheckVideo() );
        }
        
        public void OnClick()
        {
            Log.red("Ready: {0}, Active: {1}", Ready.ToString(), Active.ToString());
            if (Ready)
            {
                Game.PopupView.CreatePopupBottle(this);
            }
        }

        private IEnumerator CheckVideo()
        {
            // Waits one frame before the first check, then polls endlessly at the cached interval.
            yield return null;
            while (true)
            {
                UpdateState();
                yield return _wait;
            }
        }

        private void UpdateState()
        {
            // With no saved effect, Ready is set and the bottle is offered at once, still gated by
            // ad availability through the getter.
            if(Collection.GameData.World.BottleEffect != null) {
            
                // if Bottle is ready and previous state is not ready and videoAds is available
                if (Collection.GameData.World.BottleEffect.IsReady() && !Ready && Available)
                {
                    Game.LaborView.Refresh();
                    Ready = true;
                }
                else if (Collection.GameData.World.BottleEffect.IsCooldown() && !Ready)
                {
                    Game.LaborView.Refresh();
                    Ready = false;
                }

                // Active follows the effect's active window in both directions, and each change
                // also clears Ready.
                if (!Collection.GameData.World.BottleEffect.IsActive() && Active)
                {
                    Game.LaborView.Refresh();
                    Active = false;
                    Ready = false;
                }
                else if (Collection.GameData.World.BottleEffect.IsActive() && !Active)
                {
                    Game.LaborView.Refresh();
                    Active = true;
                    Ready = false;
                }
            }
            else
            {
                Ready = true;
            }

            // The bubble and animation are shown exactly while Ready holds, and are only toggled
            // when their state differs from it.
            if (bubble.gameObject.activeSelf != Ready)
            {
                bubble.gameObject.SetActive(Ready);
            }

            if (anim.gameObject.activeSelf != Ready)
            {
                anim.gameObject.SetActive(Ready);
            }
        }

        public void PlayVideo()
        {
            // Removing before adding keeps a single subscription even if PlayVideo is called
            // repeatedly.
            AdsManager.instance.OnVideoAddReward.RemoveListener(OnVideoReward);
            AdsManager.instance.OnVideoAddReward.AddListener(OnVideoReward);
            AdsManager.instance.ShowVideo("Bottle Screen", "Message in a bottle", gameObject); 
        }

        private void OnVideoReward(AdInfo adInfo)
        {
            // The listener is dropped on the first callback; only a rewarded result raised for
            // this object starts the effect.
            AdsManager.instance.OnVideoAddReward.RemoveListener(OnVideoReward);
            if (adInfo.caller == gameObject && adInfo.isReward == true)
            {
                Begin();
            }
        }

        public void Begin()
        {
            Active = true;
            Ready = false;

            // The timeline is contiguous. Starting at time t, the effect runs to t+4h, the
            // cooldown starts there, and it ends at t+12h.
            Collection.GameData.World.BottleEffect = new TimedEffect();
            Collection.GameData.World.BottleEffect.EffectStart = Hourglass.ProjectedNow;
            Collection.GameData.World.BottleEffect.EffectEnd = Collection.GameData.World.BottleEffect.EffectStart.Add(activeDuration);
            Collection.GameData.World.BottleEffect.CooldownStart = Collection.GameData.World.BottleEffect.EffectEnd;
            Collection.GameData.World.BottleEffect.CooldownEnd = Collection.GameData.World.BottleEffect.CooldownStart.Add(cooldownDuration);

            // Applies the new state immediately rather than waiting up to ten seconds for the next
            // poll.
            UpdateState();
            Game.LaborView.Refresh();
        }
    }
}
