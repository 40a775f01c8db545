/*
 * Hosts the garden minigame as a full-screen dialog that slides in from the right by tweening its
 * anchors from (1,0)-(2,1) to (0,0)-(1,1). Show loads the GameGarden prefab asynchronously, builds
 * it, wires its events to handlers that pay gems, grant cards, unlock the bird cage and send
 * analytics, and restores progress from saved garden data. Cards won during a session are
 * collected in rewards and animated onto the main screen when the dialog hides, and Hide also
 * saves garden and game data. The game object is destroyed when the close finishes, so each
 * opening loads it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

using TinkerIsland.Game.Garden;

namespace DriftwoodIsland
{	
	public class DialogGarden : DialogView
	{
		public static DialogGarden instance;

		[Header("References")]
		[SerializeField] private RectTransform rootView;

		private GameGarden game;
		private ResourceRequest request;

		public Dictionary<object, CardInfo> rewards = new Dictionary<object, CardInfo>();

		bool showBirdCagePopup = false;

		bool forceNextLevel = false;

		protected override void Awake()
		{
			base.Awake();
			instance = this;

			// Zero size with these anchors places the dialog one screen width to the right,
			// off-screen; WaitForLoad tweens it into view.
			rectTransform.sizeDelta = Vector2.zero;
			rectTransform.anchorMax = new Vector2(2.0f, 1.0f);
			rectTransform.anchorMin = new Vector2(1.0f, 0.0f);
		}

		/// <summary>
		/// Empty override, so clicking the shade never closes the garden.
		/// </summary>
		protected override void OnShadeClick ()
		{
		}

		protected override void OnNavigation (GameObject view)
		{
			if (view != gameObject)
			{
				return;
			}

			// While the game shows popup content, back navigation is reported as blocked instead
			// of hiding the dialog.
			if (game != null && game.popup.HasContent)
			{
				Game.Navigation.Blocked();
				return;
			}

			base.OnNavigation(view);
		}

		// SHOW
		public override void Show()
		{
			// Only a fully closed dialog starts a new load.
			if (state != DialogState.CLOSED)
			{
				return;
			}

			showBirdCagePopup = false;

			// Activated before the coroutine starts, since Unity cannot start coroutines on an
			// inactive object.
			gameObject.SetActive(true);
			request = Resources.LoadAsync<GameObject>("GameGarden");

			OnShowStart();
			StartCoroutine(WaitForLoad());
		}

		IEnumerator WaitForLoad()
		{
			yield return null;

			while(!request.isDone)
			{
				yield return null;
			}

			// OnHideEnd clears game, so after a full close the prefab is instantiated and wired
			// again.
			if (game == null)
			{
				game = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<GameGarden>();
				game.cameraFront = dialogCanvas.dialogCamera;
				game.transform.SetParent(transform);
				game.transform.localPosition = Vector3.zero;
				game.transform.localRotation = Quaternion.identity;
				game.transform.localScale = Vector3.one;
				(game.transform as RectTransform).anchorMax = new Vector2(1.0f, 1.0f);
				(game.transform as RectTransform).anchorMin = new Vector2(0.0f, 0.0f);
				(game.transform as RectTransform).sizeDelta = Vector2.zero;

				game.OnClose.AddListener(OnClose);
				game.OnReward.AddListener(OnReward);
				game.OnRewardDestroy.AddListener(OnRewardDestroy);
				game.OnSpendGems.AddListener(OnSpendGems);
				game.OnStory.AddListener(OnStory);
				game.OnCageUnlock.AddListener(OnCageUnlock);
				game.OnAnalytics.AddListener(OnSendEvent);
				game.OnPackEvent.AddListener(OnPackEvent);
				game.OnLevelCompleted.AddListener(OnLevelCompleted);
				game.OnCharactersUnlock.AddListener(OnEssenceUnlock);

				string dataKey = Collection.LoadGardenData("garden");
				GardenSaveGame gsg = GardenSaveGame.FromJson(dataKey);

				// A save with levelId 0 is discarded, so Init receives null just as for a missing
				// save.
				if (gsg != null && gsg.levelId == 0)
				{
					gsg = null;
				}

				
				game.Init(gsg, false, GardenSettings.ParseJson(GlobalSettings.GetString("gardenSettings")));
			}

			rectTransform.DOKill();
			rectTransform.DOAnchorMax(Vector2.one, 0.5f);
			// OnShowEnd fires when the anchorMin tween completes; the anchorMax tween runs
			// alongside for the same 0.5 seconds.
			rectTransform.DOAnchorMin(Vector2.zero, 0.5f).OnComplete(OnShowEnd);

			AudioController.PlayMusic ("ambient_garden");
		}

		protected override  void OnShowStart()
		{
			base.OnShowStart();

			rewards.Clear();
		}

		protected override void OnShowEnd()
		{
			base.OnShowEnd();

			// If no game was created, the dialog closes straight away.
			if (game != null)
			{
				game.OnShow();
			}
			else
			{
				OnClose();
			}
		}

		void OnClose()
		{
			Hide();
		}

		void OnReward(GardenRewardType type, GardenRewardRarity rarity, UnityEngine.Events.UnityAction<GameObject> callback)
		{
			CardInfo info = GardenHelper.GetCard(type, rarity);

			object o = GardenHelper.OpenCardFromPlay(info);
			GameObject view = GardenHelper.GetCardView(o,  info, transform);

            // Marks a reward granted mid-level; FetchSaveGame then advances one level before
            // saving unless OnRewardDestroy or OnLevelCompleted clears the flag first.
            forceNextLevel = true;

            // Dictionary.Add throws if the same opened object is added twice.
            rewards.Add(o, info);

			if (callback != null)
			{
				callback.Invoke(view);
			}
		}

		void OnRewardDestroy(GameObject go)
		{
            forceNextLevel = false;

			if (go == null)
			{
				return;
			}

			// Any exception from the despawn is swallowed.
			try
			{
				PathologicalGames.PoolManager.Pools["views"].Despawn(go.transform);
			}
			catch
			{
			}

		}

		void OnSpendGems(int amount, string reason, string context, UnityEngine.Events.UnityAction<bool> callback)
		{
			Log.green("{0}, {1}, {2}", amount, reason, context);

			// Spends above the rush-confirm threshold need confirmation: with a threshold of 10,
			// spending 12 opens ConfirmationView and a decline reports false, while spending 10
			// pays directly.
			if (amount > GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD))
			{
				ConfirmationView.instance.Show(spend => {
					if (spend)
					{
						DoSpendGems(amount, reason, context, callback);
					} 
					else if (callback != null)
					{
						callback.Invoke(false);
					}
				}, () => amount);
			}
			else
			{
				DoSpendGems(amount, reason, context, callback);
			}
		}

		void DoSpendGems(int amount, string reason, string context, UnityEngine.Events.UnityAction<bool> callback)
		{
			bool success = false;

			ItemModifier mod = new ItemModifier
			{
				Item = Collection.GetObject<Resource>("resource_gem"),
				Current = -amount
			};

			// When the player cannot pay, MissingView's callback retries the whole spend, so the
			// callback gets false now and may be invoked again by the retry.
			if (ShopManager.instance.CanPay(mod))
			{
				ShopManager.instance.TryToPay(mod, reason, context);
				success = true;
			}
			else
			{
				var info = MissingManager.instance.Buy(mod);
				info.callback = delegate {
					DoSpendGems(amount, reason, context, callback); 						
				};
				MissingView.instance.Show(info);
			}

			if (callback != null)
			{
				callback.Invoke(success);
			}
		}

		void OnStory(string storyId)
		{
			Forage f = Collection.GetObject<Forage>("forage_tinker_garden");

			Commands.CreateStory(storyId, f, null, 1.0f);
		}

		void OnPackEvent()
		{
			CardPackView.instance.Show();
		}

		void OnCageUnlock()
		{
			Labor cage = Collection.GetObject<Labor>("bird_cage");

			cage.Unlock();
			Game.LaborView.Refresh();
			Game.LaborView.Select(cage);
			Game.LaborView.Focus(cage);

			// The bird cage popup waits until the garden has fully closed.
			showBirdCagePopup = true;
		}

		void OnEssenceUnlock()
		{
			Collection.GameData.World.UseEssence = true;
			Game.ShopView.Refresh();
		}

		void OnSendEvent(string ID, Dictionary<string, object> DATA)
		{
			AnalyticsManager.SendEvent(ID, DATA);
		}

		// HIDE
		public override void Hide()
		{
			// Calls during closing are ignored, so saving and reward animation run once per close.
			if (state == DialogState.CLOSED || state == DialogState.CLOSING)
			{
				return;
			}

			OnHideStart();

			float time = 0.5f;
			rectTransform.DOKill();
			rectTransform.DOAnchorMax(new Vector2(2.0f, 1.0f), time);
			rectTransform.DOAnchorMin(new Vector2(1.0f, 0.0f), time).OnComplete(OnHideEnd);				

			// Saves at the start of the close while game still exists; OnHideEnd destroys it.
			Save();

			Game.Instance.SaveAsync();

			AnimateRewards();

		}

		public GardenSaveGame FetchSaveGame()
		{
			if (game != null)
			{
				// A pending reward moves the game one level on and saves locally before the save
				// game is read.
				if(forceNextLevel)
				{
					game.NextLevel(1);
					game.SaveLocal();
				}
				
				return game.GetSaveGame();
			}
			return null;
		}
		
		public void OnLevelCompleted() 
		{
			            // Clearing the flag keeps Save from advancing the level a second time.
			            forceNextLevel = false;

            			Save();

			Game.Instance.SaveAsync();
		}	

		protected override void OnHideEnd()
		{
			if (game != null)
			{
				game.Destroy();

				game.gameObject.SetActive(false);
				
				Destroy(game.gameObject);
				
				game = null;

				Resources.UnloadUnusedAssets();
			}

			System.GC.Collect();

			base.OnHideEnd();

			AudioController.PlayMusic ("ambient_main");

			// showBirdCagePopup is reset on the next Show.
			if (showBirdCagePopup)
			{
				BirdCageInfoView.instance.Show();
			}
				
		}

		void AnimateRewards()
		{
			List<Bird> bird = new List<Bird>();
			bool animatedEssence = false;

			// Only Essence and Bird cards are handled; essence animates once however many were
			// won, as 5 icons flying from the garden button to the people button.
			foreach(KeyValuePair<object, CardInfo> o in rewards)
			{
				switch(o.Value.cardType)
				{
					case CardType.Essence:
					{
						animatedEssence = true;
						break;
					}
					case CardType.Bird:
					{
						// Cast with as, so a key that is not a Bird adds null to the list.
						Bird b = o.Key as Bird;
						bird.Add(b);
						break;
					}

				}
			}

			rewards.Clear();

			Game.PeopleView.AnimateBirds(bird, 1.0f);

			if (animatedEssence)
			{		
                Resource essence = Collection.GetObject<Resource>("resource_essence");

                AnimationSequence.AnimateIcon(essence, 
					GardenButton.instance.rectTransform, 
					PeopleButton.instance.rectTransform , 
                    5, 1.5f, 1.5f,
					true);
			}
		}

		protected override void OnDestroy()
		{
			// Releases a still loaded game if the dialog is destroyed without finishing a close.
			if (game != null)
			{
				game.Destroy();
				game = null;
				Resources.UnloadUnusedAssets();
			}

			base.OnDestroy();
		}

		public void Save()
		{
			GardenSaveGame gsg = FetchSaveGame();

			// Nothing is written when no game is loaded.
			if (gsg != null)
			{
				Collection.SaveGardenData("garden", gsg.ToJson());
			}
		}
	}

}
