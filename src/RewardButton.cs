/*
 * Rewarded-video button. A coroutine polls every 15 seconds and shows the button, with a looping
 * bubble animation, once an ad is available and RewardData's backoff allows it. Clicking advances
 * the backoff, stops polling and requests a video tagged with this GameObject. When the matching
 * reward event arrives, the reward dialog opens with a gem roll and polling restarts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using PathologicalGames;
using DriftwoodIsland;



[RequireComponent(typeof(CanvasGroup))]
public class RewardButton : UIBehaviour {
    [SerializeField]
    private Button button;
    [SerializeField]
    private RectTransform bubble;
    [SerializeField]
    private RewardView rewardView;
    
    private CanvasGroup canvasGroup;
    private RewardData rewardData;

    [SerializeField]
    private TextMeshProUGUI debugText;

    private WaitForSeconds _wait = new WaitForSeconds(15f);

    
    private Sequence bubbleAnim;

    protected override void Awake() {
        base.Awake();

        //if not in game scene nor tutorial scene deactivate
        if (!Game.IsReady) {
            gameObject.SetActive(false);
        }
        
        rewardData = new RewardData();
        
        
    }

    protected override void Start() {
        base.Start();

        // The button and bubble stay hidden until a poll finds an ad.
        button.gameObject.SetActive(false);
        bubble.gameObject.SetActive(false);
        StartCoroutine(CheckVideo());

        //init anim
        bubble.localScale = Vector3.zero;
        // Each loop lasts 10.7 seconds: 5 s idle, a 1.3 s elastic grow, a 4 s hold and a 0.4 s
        // shrink, repeated without end.
        bubbleAnim = DOTween.Sequence();
        bubbleAnim.AppendInterval(5);
        bubbleAnim.Append(bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
        bubbleAnim.AppendInterval(4);
        bubbleAnim.Append(bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
        bubbleAnim.SetLoops(-1);

        canvasGroup = GetComponent<CanvasGroup>();
        Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
        OnTutorialUpdate();

        //update from server
        GlobalSettings.OnUpdate.AddListener(OnSettingsUpdate);
    }

    void OnSettingsUpdate() {
        rewardData.UpdateSettings();
    }

    protected override void OnDestroy() {
        GlobalSettings.OnUpdate.RemoveListener(OnSettingsUpdate);
    }
    
    
    private IEnumerator CheckVideo() {
        // StartCoroutine runs up to the first yield right away, but bubbleAnim is built later in
        // Start. Waiting one frame keeps the first pass from using it before it exists.
        yield return null;
        
        while (true) {
            if (rewardData.IsInitialized == false) {
                rewardData.Init();
            }


            //reset  timera    
            rewardData.TryToReset();

            // The poll only ever shows the button; hiding happens in OnClick and OnVideoReward.
            if (AdsManager.instance != null && AdsManager.instance.IsVideoAvailable && rewardData.CanShowAd) {
                button.gameObject.SetActive(true);
                bubble.gameObject.SetActive(true);
                bubble.DOKill();
                bubbleAnim.Rewind(true);
                bubbleAnim.Play();
            }

            yield return null;

            if (debugText != null) {
                debugText.text = rewardData.State;
            }

            yield return _wait;
        }       

    }

    private void OnTutorialUpdate() {
        // Only alpha follows the tutorial, and OnClick checks the gate itself.
        canvasGroup.alpha = Game.Instance.TutorialCanOpen("reward") ? 1 : 0;
    }
    public void OnClick() {
        //handle tutorial
        if (!Game.Instance.TutorialCanOpen("reward")) {
            return;
        }

        AudioController.Play("button_click");
        button.gameObject.SetActive(false);
        bubble.gameObject.SetActive(false);
        bubble.DOKill();
        // Rewinding returns the bubble to the sequence's start, where its scale is zero.
        bubbleAnim.Rewind(true);

        if (AdsManager.instance == null || AdsManager.instance.IsVideoAvailable == false) {
            return;
        }

        rewardData.TryToReset();
        // The delay advances and is saved before the ad plays, whether or not the ad is watched.
        rewardData.NextDelay();
        // Stopping the poll keeps the button from reappearing during the video, and OnVideoReward
        // restarts it.
        StopAllCoroutines();

        //after video
        AdsManager.instance.OnVideoAddReward.RemoveListener(OnVideoReward);
        // Removing the listener first keeps a repeated click from subscribing it twice.
        AdsManager.instance.OnVideoAddReward.AddListener(OnVideoReward);
        AdsManager.instance.ShowVideo("FedUp", "Video4Gems", gameObject);
    }


    
    private void OnVideoReward(AdInfo adInfo) {

        //unregister event
        AdsManager.instance.OnVideoAddReward.RemoveListener(OnVideoReward);

        //ckeck if video was requested by this button
        if (adInfo.caller == gameObject) {
            button.gameObject.SetActive(false);
            bubble.gameObject.SetActive(false);
            bubble.DOKill();
            bubbleAnim.Rewind(true);

            if (adInfo.isReward) {
                rewardView.Show();
                rewardView.AddReward(1);
                rewardView.UpdateView(rewardData);
            }

            
            StartCoroutine(CheckVideo());
        }
    }
}
