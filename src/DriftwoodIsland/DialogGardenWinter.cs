/*
 * Hosts the winter garden minigame inside a dialog. Show begins an async Resources load of the
 * "GameGardenWinter" prefab. WaitForLoad then instantiates the prefab, wires its events to the
 * handlers here and initialises it from a save. storyGarden decides where saves come from and go:
 * a story garden when one was passed in, otherwise the "winter" free-play slot. Rewards earned
 * during play are collected in rewards and animated into the main UI when the dialog hides, and
 * OnHideEnd destroys the game instance.
 */
namespace DriftwoodIsland {
  using UnityEngine;
  using UnityEngine.SceneManagement;
  using TMPro;
  using UnityEngine.UI;
  using UnityEngine.Events;
  using DG.Tweening;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Data;
  using Logic;
  using static Game;
  using PathologicalGames;
  using DriftwoodIsland;

  using TinkerIsland.Game.GardenWinter;

  public class DialogGardenWinter : DialogView {
    public static DialogGardenWinter instance;
    [SerializeField, Header("References")]
    private RectTransform rootView;

    private GameGarden game;
    private Garden storyGarden;
    private ResourceRequest request;
    private bool showBirdCagePopup;
    
    public Dictionary<object, CardInfo> rewards = new Dictionary<object, CardInfo>();

    protected override void Awake() {
      base.Awake();
      instance = this;

      // With zero sizeDelta, anchors from (1,0) to (2,1) park the dialog exactly one parent width
      // off to the right. Show slides the anchors to (0,0)–(1,1).
      rectTransform.sizeDelta = Vector2.zero;
      rectTransform.anchorMax = new Vector2(2f, 1f);
      rectTransform.anchorMin = new Vector2(1f, 0f);
    }

    /// <summary>
    /// Left empty so that tapping the shade does not close the minigame.
    /// </summary>
    protected override void OnShadeClick() {
    }

    public void Show(Garden garden) {
      storyGarden = garden;
      this.Show();
    }

    protected override void OnNavigation(GameObject view) {
      if (view != this.gameObject) {
        return;
      }

      // Back navigation is blocked until the game has loaded and while its own popup is showing.
      if (game == null || game.popup.HasContent) {
        Navigation.Blocked();
        return;
      }

      base.OnNavigation(view);
    }

    public override void Show() {
      // Only a fully closed dialog starts a new load, so repeated calls while opening or open do
      // nothing.
      if (this.state != DialogState.CLOSED) {
        return;
      }

      showBirdCagePopup = false;

      this.gameObject.SetActive(true);

      request = Resources.LoadAsync<GameObject>("GameGardenWinter");

      this.OnShowStart();

      StartCoroutine(this.WaitForLoad());
    }

    IEnumerator WaitForLoad() {
      // Waits one frame before polling the async load.
      yield return null;

      while (request.isDone == false) {
        yield return null;
      }

      // game is null on the first show and after each OnHideEnd, so every reopen after a full
      // close builds and initialises a fresh instance.
      if (game == null) {
        game = GameObject.Instantiate(request.asset as GameObject).GetComponent<GameGarden>();
        game.cameraFront = dialogCanvas.dialogCamera;
        game.transform.SetParent(this.transform);
        game.transform.localPosition = Vector3.zero;
        game.transform.localRotation = Quaternion.identity;
        game.transform.localScale = Vector3.one;
        (game.transform as RectTransform).anchorMax = new Vector2(1f, 1f);
        (game.transform as RectTransform).anchorMin = new Vector2(0f, 0f);
        (game.transform as RectTransform).sizeDelta = Vector2.zero;

        game.OnClose.AddListener(OnClose);
        game.OnReward.AddListener(OnReward);
        game.OnRewardDestroy.AddListener(OnRewardDestroy);
        game.OnSpendGems.AddListener(OnSpendGems);
        game.OnStory.AddListener(OnStory);
        game.OnAnalytics.AddListener(OnSendEvent);
        game.OnPackEvent.AddListener(OnPackEvent);
        game.OnLevelCompleted.AddListener(OnLevelCompleted);
        game.OnCharactersUnlock.AddListener(OnEssenceUnlock);

        // With no story garden, free play loads the progress that it saved under "winter".
        string jsonSave = storyGarden != null ? storyGarden.Start() : Collection.LoadGardenData("winter");

        GardenSaveGame save = GardenSaveGame.FromJson(jsonSave);

        // An empty groupId becomes null, so a free-play save (story group null) still matches the
        // check below.
        if (save != null && string.IsNullOrEmpty(save.groupId)) {
          save.groupId = null;
        }

        GardenSettings localSettings = GardenSettings.ParseJson(GlobalSettings.GetString("gardenWinterSettings", null));
        // A save from a different group is dropped and the game starts fresh.
        if (save != null && save.groupId != (storyGarden != null ? storyGarden.GroupId : null)) {
          save = null;
        }

        game.Init(save, storyGarden != null ? storyGarden.GroupId : null, false, localSettings);
      }

      // Kills any running slide tween before sliding in. OnShowEnd fires when the anchor tween
      // completes.
      rectTransform.DOKill();
      rectTransform.DOAnchorMax(Vector2.one, .5f);
      rectTransform.DOAnchorMin(Vector2.zero, .5f).OnComplete(OnShowEnd);

      AudioController.PlayMusic("ambient_winter");
      AudioController.Play("ambient_winter_chimes");
    }

    protected override void OnShowStart() {
      base.OnShowStart();

      rewards.Clear();
    }

    protected override void OnShowEnd() {
      base.OnShowEnd();

      // If no game instance exists by the time the slide-in finishes, the dialog closes itself.
      if (game != null) {
        game.OnShow();
      } else {
        OnClose();
      }
    }

    void OnClose() {
      Hide();
    }

    /// <summary>
    /// Resolves a card from the reward type and rarity, opens it, and builds its view under this
    /// dialog. The card is recorded for AnimateRewards, and the view is handed back to the game
    /// through callback. Dictionary.Add throws if the same card object is already recorded.
    /// </summary>
    void OnReward(GardenRewardType type, GardenRewardRarity rarity, UnityAction<GameObject> callback) {
      Debug.Log("OnReward");
      CardInfo cardInfo = GardenHelper.GetCard(type, rarity);

      object card = GardenHelper.OpenCardFromPlay(cardInfo);
      GameObject cardView = GardenHelper.GetCardView(card, cardInfo, transform);

      rewards.Add(card, cardInfo);

      if (callback != null) {
        callback.Invoke(cardView);
      }
    }

    void OnRewardDestroy(GameObject go) {
      if (go == null) {
        return;
      }

      // Returns the reward view to the "views" pool. Any exception from Despawn is ignored.
      try {
        PoolManager.Pools["views"].Despawn(go.transform);
      } catch { }
    }

    void OnSpendGems(int amount, string reason, string context, UnityAction<bool> callback) {
      Log.green("{0}, {1}, {2}", amount, reason, context);

      // Amounts above the rush-confirm threshold need the player's confirmation. Declining reports
      // false, and the second lambda supplies the amount for the confirmation view to show.
      if (amount > GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD)) {
        ConfirmationView.instance.Show((bool spend) => {
          if (spend) {
            DoSpendGems(amount, reason, context, callback);
          } else {
            if (callback != null) {
              callback.Invoke(false);
            }
          }
        }, () => { return amount; });
      } else {
        DoSpendGems(amount, reason, context, callback);
      }
    }

    /// <summary>
    /// Pays with a negative gem modifier. When the player cannot pay, the missing-resources view
    /// opens and its callback retries the whole spend. In that case callback receives false right
    /// away and may be invoked again by the retry.
    /// </summary>
    void DoSpendGems(int amount, string reason, string context, UnityAction<bool> callback) {
      bool result = false;
      ItemModifier mod = new ItemModifier();
      mod.Item = Collection.GetObject<Resource>("resource_gem");
      mod.Current = -amount;

      if (ShopManager.instance.CanPay(mod)) {
        ShopManager.instance.TryToPay(mod, reason, context);
        result = true;
      } else {
        MissingInfo info = MissingManager.instance.Buy(mod);

        info.callback = () => {
          this.DoSpendGems(amount, reason, context, callback);
        };

        MissingView.instance.Show(info);
      }

      if (callback != null) {
        callback.Invoke(result);
      }
    }

    void OnStory(string storyId) {
      Forage forage = Collection.GetObject<Forage>("forage_tinker_garden");
      Commands.CreateStory(storyId, forage, null, 1f);
    }

    void OnPackEvent() {
      CardPackView.instance.Show();
    }

    /// <summary>
    /// Unlocks the bird cage labor and focuses it in the labor view. The flag makes OnHideEnd show
    /// the bird cage info popup once the dialog has closed.
    /// </summary>
    void OnCageUnlock() {
      Labor cage = Collection.GetObject<Labor>("bird_cage");
      cage.Unlock();
      Game.LaborView.Refresh();
      Game.LaborView.Select(cage);
      Game.LaborView.Focus(cage);

      showBirdCagePopup = true;
    }

    void OnEssenceUnlock() {
      Collection.GameData.World.UseEssence = true;
      Game.ShopView.Refresh();
    }

    void OnSendEvent(string ID, Dictionary<string, object> DATA) {
      AnalyticsManager.SendEvent(ID, DATA);
    }

    public override void Hide() {
      // Returns if the dialog is already closing or closed, so the save and reward animation run
      // once per close.
      if (state == DialogState.CLOSED || state == DialogState.CLOSING) {
        return;
      }

      OnHideStart();

      float duration = .5f;

      rectTransform.DOKill();
      rectTransform.DOAnchorMax(new Vector2(2f, 1f), duration);
      rectTransform.DOAnchorMin(new Vector2(1f, 0f), duration).OnComplete(OnHideEnd);

      // Saves right away rather than in OnHideEnd, because OnHideEnd destroys the game instance. A
      // story garden is ended and released; free play writes to the "winter" slot.
      GardenSaveGame save = FetchSaveGame();
      if (save != null) {
        if (storyGarden != null) {
          storyGarden.End(save.ToJson(), false);
          storyGarden = null;
        } else {
          Collection.SaveGardenData("winter", save.ToJson());
        }
      }

      Game.Instance.SaveAsync();

      AnimateRewards();
    }

    public GardenSaveGame FetchSaveGame() {
      if (game != null) {
        return game.GetSaveGame();
      } else {
        return null;
      }
    }

    /// <summary>
    /// Free play saves after every level. A story garden receives the save through LevelComplete,
    /// and when that returns true the garden is released and the dialog closes.
    /// </summary>
    public void OnLevelCompleted(bool isLastLevel) {
      Log.log(this, isLastLevel);
      GardenSaveGame save = this.FetchSaveGame();
      
      if (save != null) {
        if (storyGarden == null) {
          Collection.SaveGardenData("winter", save.ToJson());
          Game.Instance.SaveAsync();
        }

        if (storyGarden != null && storyGarden.LevelComplete(save.ToJson(), isLastLevel) == true) {
          storyGarden = null;
          Hide();
        }
      }
    }

    protected override void OnHideEnd() {
      // Destroys the game and unloads unused assets, so the next Show reloads the prefab from
      // scratch.
      if (game != null) {
        game.Destroy();

        game.gameObject.SetActive(false);
        GameObject.Destroy(game.gameObject);
        game = null;
        Resources.UnloadUnusedAssets();
      }

      GC.Collect();

      base.OnHideEnd();

      AudioController.Stop("ambient_winter_chimes");
      AudioController.PlayMusic("ambient_main");

      if (showBirdCagePopup == true) {
        BirdCageInfoView.instance.Show();
      }
    }

    /// <summary>
    /// Sorts the recorded rewards into birds and an essence flag, then clears them. Birds are
    /// animated in the people view. Any essence reward flies five essence icons from the garden
    /// button to the people button.
    /// </summary>
    private void AnimateRewards() {
      List<Bird> birds = new List<Bird>();
      bool essence = false;

      foreach (KeyValuePair<object, CardInfo> pair in rewards) {
        switch (pair.Value.cardType) {
          case CardType.Essence:
            essence = true;
            break;
          case CardType.Bird:
            Bird b = pair.Key as Bird;
            birds.Add(b);
            break;
        }
      }

      rewards.Clear();

      Game.PeopleView.AnimateBirds(birds, 1f);

      if (essence == true) {
        Resource resource = Collection.GetObject<Resource>("resource_essence");
        AnimationSequence.AnimateIcon(resource, GardenButton.instance.rectTransform, PeopleButton.instance.rectTransform, 5, 1.5f, 1.5f, true);
      }
    }

    /// <summary>
    /// Tears down a live game if the dialog object is destroyed while it is still open.
    /// </summary>
    protected override void OnDestroy() {
      if (game != null) {
        game.Destroy();

        game = null;
        Resources.UnloadUnusedAssets();
      }

      base.OnDestroy();
    }

    /// <summary>
    /// Writes the current progress without ending the story garden, unlike Hide, which calls End.
    /// </summary>
    public void Save() {
      GardenSaveGame save = this.FetchSaveGame();

      if (save != null) {
        if (storyGarden != null) {
          storyGarden.Save(save.ToJson());
        } else {
          Collection.SaveGardenData("winter", save.ToJson());
        }
      }
    }
  };
}
