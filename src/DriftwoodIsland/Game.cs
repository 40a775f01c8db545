/*
 * Runs the game from one scene object: it exposes the scene's views through static accessors, sets
 * up libraries, holds play until server time is settled, turns drags of person cards into work
 * assignments, and saves the game data. Begin loads managers and views, registers the drag
 * listeners and starts ServerTimeEnforcer, whose end calls ContinueGame to set isReady. The static
 * flags isLoaded, isReady and isSaving gate Update, the once-a-second UpdateSeconds loop and both
 * save paths. The drag handlers share dragCard, the start/current points and a sample list that
 * LateUpdate fills. Saves deep-clone GameData under a shared lock, then serialize it either at
 * once (pause, quit) or on a background thread.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CielaSpike;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Tutorial;
using DriftwoodIsland.Data;
using ProtoBuf.Meta;
using System.IO;
using Fabric.Crashlytics;
using DG.Tweening;
using OblaVan;

namespace DriftwoodIsland
{
	[System.Serializable]
	public class Game : MonoBehaviour
	{
		public string userId;
		public string sessionId;
		string _playfabId;
		/// <summary>
		/// Every assignment, including one of the same value, also writes the id to PlayerPrefs
		/// under "playfabId".
		/// </summary>
		public string PlayfabId {
			get { return _playfabId; }
			set {
				_playfabId = value;
				PlayerPrefs.SetString ("playfabId", _playfabId);
			}
		}

		/// <summary>
		/// Invoked at the end of DoExplore, DoForage, DoLabor and DoBuild, after Work.Add and the
		/// view refreshes.
		/// </summary>
		public UnityEvent OnPersonWorkAssign = new UnityEvent ();

		#region Views
		/// <summary>
		/// Set in Awake. Each static view accessor below dereferences it, so calling one before
		/// Awake runs throws a NullReferenceException.
		/// </summary>
		static Game instance = null;

		public static Game Instance {
			get {
				return instance;
			}
		}
		[SerializeField] RectTransform main;
		public static RectTransform MainView {
			get { return instance.main; }
		}
		[SerializeField] PartsListView partsView;
		public static PartsListView PartsView {
			get { return instance.partsView; }
		}
		[SerializeField] ExploreMapView exploreView;
		public static ExploreMapView ExploreView {
			get { return instance.exploreView; }
		}
		[SerializeField] ForageDialView forageView;
		public static ForageDialView ForageView {
			get { return instance.forageView; }
		}
		[SerializeField] BuildDialView buildView;
		public static BuildDialView BuildView {
			get { return instance.buildView; }
		}
		[SerializeField] LaborDialView laborView;
		public static LaborDialView LaborView {
			get { return instance.laborView; }
		}
		[SerializeField] ResourceListView resourcesView;
		public static ResourceListView ResourcesView {
			get { return instance.resourcesView; }
		}
		[SerializeField] BubbleManagerView bubbleView;
		public static BubbleManagerView BubbleView {
			get { return instance.bubbleView; }
		}
		[SerializeField] PeopleView peopleView;
		public static PeopleView PeopleView {
			get { return instance.peopleView; }
		}

		[SerializeField] CampView campView;
		public static CampView CampView {
			get { return instance.campView; }
		}
		[SerializeField] ShopView shopView;
		public static ShopView ShopView {
			get { return instance.shopView; }
		}
		[SerializeField] PopupManagerView popupView;
		public static PopupManagerView PopupView {
			get { return instance.popupView; }
		}
		[SerializeField] RehabView rehabView;
		public static RehabView RehabView {
			get { return instance.rehabView; }
		}
		[SerializeField] TutorialView tutorialView;
		public static TutorialView Tutorial {
			get { return instance.tutorialView; }
		}
		/// <summary>
		/// Returns GameNavigation's own singleton, not a field of this instance, so it works
		/// without a Game instance.
		/// </summary>
		public static GameNavigation Navigation {
			get {
				return GameNavigation.Instance;
			}
		}
		#endregion

		#region Loading/Saving
		static bool isSaving;
		public static bool IsSaving {
			get { return isSaving; }
		}
		static bool isReady;
		/// <summary>
		/// True only when both flags are set. Begin sets isLoaded before it starts
		/// ServerTimeEnforcer, and ContinueGame sets isReady when that coroutine finishes.
		/// </summary>
		public static bool IsReady {
			get { return isLoaded && isReady; }
		}
		static bool isLoaded;
		public static bool IsLoaded {
			get { return isLoaded; }
		}
		#endregion

		public void Awake ()
		{
			// Both flags are cleared here, so Update, UpdateSeconds and SaveAsync do nothing until
			// Begin and the server-time check have run.
			isReady = false;
			isLoaded = false;
			lastSavedTime = System.DateTime.UtcNow;

			instance = this;
			Localization.Init ("en");

			// Goes through the property setter, which also applies quality level 0.
			targetFPS = TargetFPS.LOW;
			DG.Tweening.DOTween.Init (true, true, DG.Tweening.LogBehaviour.Verbose);
			DG.Tweening.DOTween.defaultEaseOvershootOrAmplitude = 1.2f;

			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			// Any change in reachability restarts the server-time coroutine, and ContinueGame then
			// runs again.
			Hourglass.onInternetReachabiliyChange.AddListener (HandleInternetReachability);
			Screen.fullScreen = true;
		}

		/// <summary>
		/// Correction factor between the screen width and the width of the main panel.
		/// The ratio is rounded so that the scale factor is an integer,
		/// making the ratio of the two pixel values an integer.
		/// </summary>
		public static float viewScaleCorrection {
			// With no instance the correction is 1. Example: a screen 1080 pixels wide and a main
			// panel 400 wide give a ratio of 2.7, which rounds to 3, so the result is 3/2.7 ≈
			// 1.111. Multiplying the ratio by that factor gives exactly 3.
			get {
				if (instance == null)
					return 1f;
				//The instance.main.sizeDelta.x is the pixel width of this main panel
				float ratio = (float)Screen.width / (float)instance.main.sizeDelta.x;
				return Mathf.Round (ratio) / ratio;
			}
		}
		TargetFPS _targetFPS = TargetFPS.LOW;
		/// <summary>
		/// LOW selects quality index 0 and HIGH selects index 1. The false argument skips the
		/// expensive changes. Any other value only stores the field.
		/// </summary>
		public TargetFPS targetFPS {
			get { return _targetFPS; }
			set {
				_targetFPS = value;
				switch (_targetFPS) {
				case TargetFPS.LOW:
					QualitySettings.SetQualityLevel (0, false);
					break;
				case TargetFPS.HIGH:
					QualitySettings.SetQualityLevel (1, false);
					break;
				}
			}
		}
		/// <summary>
		/// One drag sample: the card's local position and Time.realtimeSinceStartup at the moment
		/// it was recorded.
		/// </summary>
		struct PositionTime
		{
			public Vector3 position;
			public float time;
		}

		/// <summary>
		/// Order matters: data and views load before the listeners are attached, and isLoaded is
		/// set before the coroutine starts. Stopping by name first means only one
		/// ServerTimeEnforcer runs after repeated calls.
		/// </summary>
		public void Begin ()
		{
			AchievementManager.Init ();
			BillingManager.Init ();
			Load ();
			RegisterListeners ();
			Notifications.Init ();

			Notifications.CancelAllLocalNotifications ();
			Notifications.ClearAllNotifications ();

			AudioController.PlayMusic ("ambient_main");

			isLoaded = true;
			StopCoroutine ("ServerTimeEnforcer");
			StartCoroutine ("ServerTimeEnforcer");
		}

		/// <summary>
		/// Can run more than once, once per finished ServerTimeEnforcer. Removing the listener
		/// before adding it keeps Commands.BeforeWork registered a single time. isReady is set
		/// before Refresh so views see a ready game.
		/// </summary>
		void ContinueGame ()
		{
			Work.OnAssignmentComplete.RemoveListener (Commands.BeforeWork);
			Work.OnAssignmentComplete.AddListener (Commands.BeforeWork);
			Work.InitLabor ();

			isReady = true;
			Refresh ();
			Loader.Hide ();
		}
		/// <summary>
		/// The managers load before the views, and the views read from them.
		/// </summary>
		void Load ()
		{
			ShopManager.instance.Load ();
			LogbookView.instance.Load ();
			BuildManager.instance.Load ();
			ValuePackManager.instance.Load ();

			resourcesView.Load ();
			peopleView.Load ();
			exploreView.Load ();
			forageView.Load ();
			buildView.Load ();
			laborView.Load ();
			campView.Load ();
			shopView.Load ();
			rehabView.Load ();
			partsView.Load ();
		}

		void RegisterListeners ()
		{
			peopleView.onDown.AddListener (OnPeopleDown);
			peopleView.onUp.AddListener (OnPeopleUp);
			peopleView.onDrag.AddListener (OnPeopleDrag);
			peopleView.onPersonChange.AddListener (OnPeopleChange);
			Navigation.onBack.AddListener (OnNavigation);
		}

		/// <summary>
		/// A null argument is ignored. The flags drop first so Update and UpdateSeconds pause while
		/// GameData is swapped. The UID is cleared and AfterDeserialize runs before the data
		/// becomes Collection.GameData. SaveAsync at the end only saves if Hourglass has been
		/// checked.
		/// </summary>
		public void NewGame (GameData gameData)
		{
			if (gameData == null)
				return;

			Collection.IsNewGame = false;
			Collection.DoUpgrade = true;
			isReady = false;
			isLoaded = false;
			Collection.IsGameDataLoaded = false;

			tutorialView.Cancel ();

			Collection.IsGameDataLoaded = false;
			AchievementManager.instance.Delete ();
			LogbookView.instance.Delete ();

			gameData.UID = null;
			Collection.CookBook = Collection.SaveLoad.LoadCookBook ();
			Collection.Factory.AfterDeserialize (gameData);
			Collection.GameData = gameData;
			Collection.IsGameDataLoaded = true;

			CampView.AnimateBuildings = false;

			Refresh ();
			ShopView.Refresh ();
			isReady = true;
			isLoaded = true;

			SaveAsync ();
		}

		public void TestNavigation ()
		{
			Navigation.Back ();
		}

		/// <summary>
		/// Quits when Back reports no view to return to.
		/// </summary>
		protected void OnNavigation (GameObject view)
		{
			if (view == null)
				Application.Quit ();
		}

		/// <summary>
		/// Starts a card drag. The pointer goes into the card's parent space and has the card's
		/// position taken away, so start holds the grab offset and the card stays under the finger.
		/// Any drag still running is cancelled first. The frame rate is raised for the gesture.
		/// </summary>
		void OnPeopleDown (PointerEventData data, PersonView VIEW)
		{
			if (VIEW == null) {
				return;
			}

			VIEW.dragVelocity = Vector3.zero;
			if (dragCard != null) {
				//if accidented a person is dragging and user initiates a new drag, cancel the drag
				CancelDrag ();
			}
			targetFPS = TargetFPS.HIGH;
			// The first entry in Camera.allCameras is used as the event camera.
			RectTransformUtility.ScreenPointToLocalPointInRectangle (VIEW.transform.parent as RectTransform, data.position, Camera.allCameras [0], out start);
			start -= (Vector2)VIEW.transform.localPosition;

			ClearSamples ();
			dragEase = false;
			VIEW.transform.DOKill ();
			VIEW.transform.DOScale (new Vector3 (peopleScale, peopleScale, 1f), 0.3f).SetEase (Ease.InOutBack);
			peopleView.ShowBottomCard = true;
			(forageView.HandleView as ForageHandleView).ShowHandleTitle ();
			(exploreView.HandleView as ExploreHandleView).ShowHandleTitle ();
			(buildView.HandleView as BuildHandleView).ShowHandleTitle ();
			(laborView.HandleView as LaborHandleView).ShowHandleTitle ();
			BubbleView.RemoveAllBubbles ();
			dragCard = VIEW;
		}
		/// <summary>
		/// Moves the card to pointer minus grab offset and marks which dial it would drop into.
		/// Inside dragThreshold the drop target is cleared. The same sector test is repeated in
		/// OnPeopleUp.
		/// </summary>
		void OnPeopleDrag (PointerEventData data, PersonView VIEW)
		{
			if (VIEW == null) {
				return;
			}
			RectTransformUtility.ScreenPointToLocalPointInRectangle (peopleView.CurrentView.transform.parent as RectTransform, data.position, Camera.allCameras [0], out current);
			VIEW.transform.localPosition = current - start;
			Transform card = VIEW.transform;
			float dist = Vector3.Distance (peopleView.transform.position, card.position);
			if (dist >= dragThreshold) {
				//check the direction of VIEW relative to peopleView
				RectTransform canvasRT = peopleView.canvas.transform as RectTransform;
				Rect rect = canvasRT.rect;
				//check -90, 0, 180, 90
				float cornerAngle = Mathf.Atan2 (peopleView.transform.position.y + rect.height, peopleView.transform.position.x + rect.width) * Mathf.Rad2Deg;
				// The angle is of the vector from the card to the peopleView centre. A card below
				// the centre gives about 90 (Build), above gives about -90 (Explore), left gives 0
				// (Forage) and right gives 180 (Labor).
				float rad = Mathf.Atan2 (peopleView.transform.position.y - card.position.y, peopleView.transform.position.x - card.position.x);
				float angle = rad * Mathf.Rad2Deg;
				if (Mathf.Abs (Mathf.DeltaAngle (angle, -90f)) < 90 - cornerAngle) {
					VIEW.SetPotentialDrop (ExploreView.CurrentModel);
				} else if (Mathf.Abs (Mathf.DeltaAngle (angle, 0)) <= cornerAngle) {
					VIEW.SetPotentialDrop (ForageView.CurrentModel);
				} else if (Mathf.Abs (Mathf.DeltaAngle (angle, 180)) <= cornerAngle) {
					VIEW.SetPotentialDrop (LaborView.CurrentModel);
				} else if (Mathf.Abs (Mathf.DeltaAngle (angle, 90f)) < 90 - cornerAngle) {
					VIEW.SetPotentialDrop (BuildView.CurrentModel);
				} else {
					VIEW.SetPotentialDrop (null);
				}
			} else {
				VIEW.SetPotentialDrop (null);
			}
		}
		/// <summary>
		/// Switching to a different person card while another is being dragged cancels the old
		/// drag.
		/// </summary>
		private void OnPeopleChange (PointerEventData data, PersonView VIEW)
		{
			if (dragCard != null && dragCard != VIEW) {
				//if accidented a person is dragging and user initiates a new drag, cancel the drag for the new one
				CancelDrag ();
			}
		}
		/// <summary>
		/// Returns the dragged card to its slot at once, with no easing, brings the group controls
		/// to the front, clears the samples and lowers the frame rate.
		/// </summary>
		void CancelDrag ()
		{
			dragEase = false;
			if (dragCard != null) {
				dragCard.SetPotentialDrop (null);
				dragCard.transform.localPosition = Vector3.zero;
				peopleView.groupControls.transform.SetAsLastSibling ();
				dragCard = null;
			}
			ClearSamples ();
			targetFPS = TargetFPS.LOW;
		}
		/// <summary>
		/// Ends a drag. It hides the handle titles and repeats the sector test from OnPeopleDrag.
		/// In the chosen sector it calls the TryTo method, and on success completes the scale tween
		/// before calling the Do method. It then sets the release velocity and either eases the
		/// card home or finishes the drop.
		/// </summary>
		void OnPeopleUp (PointerEventData data, PersonView VIEW)
		{
			if (VIEW == null) {
				return;
			}
			Transform card = VIEW.transform;
			VIEW.SetPotentialDrop (null);
			(forageView.HandleView as ForageHandleView).HideHandleTitle ();
			(exploreView.HandleView as ExploreHandleView).HideHandleTitle ();
			(buildView.HandleView as BuildHandleView).HideHandleTitle ();
			(laborView.HandleView as LaborHandleView).HideHandleTitle ();
			dragEase = false;
			card.DOKill ();
			card.DOScale (Vector3.one, 0.3f).SetEase (Ease.InOutBack);
			bool sentPerson = false;
			float dist = Vector3.Distance (peopleView.transform.position, card.position);
			if (dist >= dragThreshold) {
				//check the direction of VIEW relative to peopleView
				RectTransform canvasRT = peopleView.canvas.transform as RectTransform;
				Rect rect = canvasRT.rect;
				//check -90, 0, 180, 90
				float cornerAngle = Mathf.Atan2 (peopleView.transform.position.y + rect.height, peopleView.transform.position.x + rect.width) * Mathf.Rad2Deg;
				float rad = Mathf.Atan2 (peopleView.transform.position.y - card.position.y, peopleView.transform.position.x - card.position.x);
				float angle = rad * Mathf.Rad2Deg;
				if (Mathf.Abs (Mathf.DeltaAngle (angle, -90f)) < 90 - cornerAngle) {
					sentPerson = TryToExplore ();
					if (sentPerson) {
						// DOComplete jumps the scale tween to its end so the card is at full size
						// before it is assigned.
						card.DOComplete ();
						DoExplore ();
					}
				} else if (Mathf.Abs (Mathf.DeltaAngle (angle, 0)) <= cornerAngle) {
					sentPerson = TryToForage ();
					if (sentPerson) {
						card.DOComplete ();
						DoForage ();
					}
				} else if (Mathf.Abs (Mathf.DeltaAngle (angle, 180)) <= cornerAngle) {
					sentPerson = TryToLabor ();
					if (sentPerson) {
						card.DOComplete ();
						DoLabor ();
					}
				} else if (Mathf.Abs (Mathf.DeltaAngle (angle, 90f)) < 90 - cornerAngle) {
					sentPerson = TryToBuild ();
					if (sentPerson) {
						card.DOComplete ();
						DoBuild ();
					}
				}
			}
			if (samples.Count < 2) {
				VIEW.dragVelocity = Vector3.zero;
			} else {
				// The average velocity over the kept samples, scaled by 1.2. Example: the oldest
				// and newest samples are 100 units apart and 0.1 s apart, giving 1000 units/s, so
				// dragVelocity is 1200.
				VIEW.dragVelocity = (samples.Last.Value.position - samples.First.Value.position) / (samples.Last.Value.time - samples.First.Value.time) * 1.2f;
			}
			if (!sentPerson) {
				// With dragEase set, LateUpdate carries on from dragVelocity and glides the card
				// back to zero.
				dragEase = true;
				card.DOKill ();
				card.DOScale (new Vector3 (1f, 1f, 1f), 0.3f).SetEase (Ease.InOutBack);
			} else {
				dragEase = false;
				OnPeopleDrop ();
			}
		}
		void ClearSamples ()
		{
			samples.Clear ();
		}
		void AddSample (Vector3 pos)
		{
			// Only the newest 10 samples are kept, so the release velocity reflects the last few
			// frames of the drag.
			samples.AddLast (new PositionTime { position = pos, time = Time.realtimeSinceStartup });
			while (samples.Count > 10)
				samples.RemoveFirst ();
		}
		/// <summary>
		/// Runs after the pointer handlers each frame. While easing, SmoothDamp pulls the card to
		/// its slot with a 0.2 s smoothing time, using the card's dragVelocity as its running
		/// velocity. Once the speed falls below 2, the drag ends and the frame rate drops. While
		/// not easing, each frame adds a position sample.
		/// </summary>
		void LateUpdate ()
		{
			if (dragCard == null) {
				return;
			}
			if (dragEase) {
				dragCard.transform.localPosition = Vector3.SmoothDamp (dragCard.transform.localPosition, Vector3.zero, ref dragCard.dragVelocity, 0.2f);
				//normally it reaches maximum starightness at the 5th frame, so the threshold is chosen to be 120% (which is about 2) of the maximum speed
				if (dragCard.dragVelocity.magnitude < 2) {
					dragEase = false;
					dragCard.transform.localPosition = Vector3.zero;
					dragCard = null;
					ClearSamples ();
					targetFPS = TargetFPS.LOW;
					PeopleView.ShowBottomCard = false;
				}
			} else if (dragCard != null) {
				AddSample (dragCard.transform.localPosition);
			}
		}
		/// <summary>
		/// A successful drop clears dragCard without moving the card. The current card and then the
		/// group controls are moved to the top of their siblings so they draw above the others.
		/// </summary>
		void OnPeopleDrop ()
		{
			targetFPS = TargetFPS.LOW;
			dragCard = null;
			if (peopleView.CurrentView != null) {
				peopleView.CurrentView.transform.SetAsLastSibling ();
			}
			peopleView.groupControls.transform.SetAsLastSibling ();
			PeopleView.ShowBottomCard = false;
		}

		#region Tutorial
		public bool IsTutorialActive {
			// Reads Collection.GameData.Tutorial, so GameData must be set whenever the tutorial is
			// enabled and present.
			get { return useTutorial && Tutorial != null && Collection.GameData.Tutorial.Enabled; }
		}

		/// <summary>
		/// When no tutorial is active, the selection, open and deploy checks allow everything,
		/// while MustSelectInGroup returns false.
		/// </summary>
		public bool TutorialCanSelect (string ID)
		{
			if (!IsTutorialActive)
				return true;
			return Tutorial.CanSelect (ID);
		}

		public bool TutorialMustSelectInGroup (string GROUP)
		{
			if (!IsTutorialActive)
				return false;
			return Tutorial.MustSelectInGroup (GROUP);
		}
		public bool TutorialCanOpen (string ID)
		{
			if (!IsTutorialActive)
				return true;
			return Tutorial.CanOpen (ID);
		}

		public bool TutorialCanDeploy (Location location, Person person)
		{
			if (!IsTutorialActive)
				return true;
			return Tutorial.CanDeploy (location, person);
		}
		[Header ("Settings")]
		[SerializeField] bool useTutorial = true;
		#endregion

		#region Person Assignement Settings
		[Header ("People Assignment Settings")]
		[SerializeField]  float dragThreshold = 50f;
		float peopleScale = 1f;
		#endregion

		#region Background Manager
		[SerializeField] Camera mainCamera;
		[SerializeField] DialogCanvas dialogCanvas;
		Camera _currentCamera;
		/// <summary>
		/// Assigning null goes back to mainCamera. The camera in use before is disabled before the
		/// new one is enabled, so one of the two is on, and the dialog canvas visibility is updated
		/// after each switch.
		/// </summary>
		public Camera CurrentCamera {
			get { return _currentCamera == null ? mainCamera : _currentCamera; }
			set {
				if (_currentCamera != null) {
					_currentCamera.enabled = false;
				} else {
					mainCamera.enabled = false;
				}
				_currentCamera = (value == null) ? mainCamera : value;
				_currentCamera.enabled = true;
				dialogCanvas.UpdateVisibility ();
			}
		}
		#endregion

		#region explore
		Vector2 start;
		Vector2 current;
		#endregion
		PersonView dragCard;
		bool dragEase;

		/// <summary>
		/// Drag samples, oldest first. They are filled in LateUpdate and cleared when a drag
		/// starts, is cancelled or finishes easing.
		/// </summary>
		System.Collections.Generic.LinkedList<PositionTime> samples = new System.Collections.Generic.LinkedList<PositionTime> ();

		/// <summary>
		/// Checks run in order and the first failure ends the call. Most failures show a bubble
		/// over the person and bounce the handle back. The early returns for a missing person or
		/// location, and for dropping onto the current hunt while no hunt is active, give no
		/// feedback.
		/// </summary>
		public bool TryToExplore ()
		{
			if (object.ReferenceEquals (peopleView.CurrentModel, null)) {
				return false;
			}
			if (object.ReferenceEquals (exploreView.CurrentModel, null)) {
				return false;
			}
			if (useTutorial) {
				if (!TutorialCanDeploy (exploreView.CurrentModel, peopleView.CurrentModel)) {
					ExploreView.HandleView.BounceBack ();
					return false;
				}
			}
			Explore explore = ExploreView.CurrentModel;
			HuntState state = HuntManager.GetState ();
			if (state.Data == null || state.Type != HuntStateType.Active) {
				HuntExplore hunt = HuntManager.GetCurrentHunt ();
				if (hunt != null && ReferenceEquals (hunt, ExploreView.CurrentModel)) {
					return false;
				}
			}
			if (!PersonExtension.CanExplore (peopleView.CurrentModel)) {
				BubbleView.AddBubble (Localization.Get (320), PeopleView.CurrentView.transform);
				ExploreView.HandleView.BounceBack ();
				return false;
			} else if (LocationExtension.IsBusyWorking (explore)) {
				BubbleView.AddBubble (Localization.Get (321), PeopleView.CurrentView.transform);
				ExploreView.HandleView.BounceBack ();
				return false;
			} else if (!LocationExtension.HasStories (explore)) {
				if (LocationExtension.IsPayed (explore) || LocationExtension.CanPay (explore)) {
					//Goto search
				} else {
					if (explore.Discover.Amount.IsFull () && LocationExtension.HasSearch (explore) && !Collection.GameData.World.UseParts) {
						BubbleView.AddBubble (Localization.Get (322), PeopleView.CurrentView.transform);
						ExploreView.HandleView.BounceBack ();
						return false;
					} else if (explore.Discover.Amount.IsFull () && LocationExtension.HasSearch (explore) && !Collection.GameData.World.UseParts) {
					} else {
						MissingInfo missing = MissingManager.instance.Buy (explore);
						MissingView.instance.Show (missing);
					}
					BubbleView.AddBubble (Localization.Get (323), PeopleView.CurrentView.transform);
					ExploreView.HandleView.BounceBack ();
					return false;
				}
				// Once payment is possible, a full discovery with search (parts off) or without
				// search is refused, and so is a search location that has no parts left while
				// parts are in use.
				if (explore.Discover.Amount.IsFull () && LocationExtension.HasSearch (explore) && !Collection.GameData.World.UseParts) {
					BubbleView.AddBubble (Localization.Get (322), PeopleView.CurrentView.transform);
					ExploreView.HandleView.BounceBack ();
					return false;
				} else if (explore.Discover.Amount.IsFull () && !LocationExtension.HasSearch (explore)) {
					BubbleView.AddBubble (Localization.Get (324), PeopleView.CurrentView.transform);
					ExploreView.HandleView.BounceBack ();
					return false;
				} else if (LocationExtension.IsSearch (explore) && !LocationExtension.HasAvailableParts (explore) && Collection.GameData.World.UseParts) {
					//search for parts and no parts available!
					ExploreView.HandleView.BounceBack ();
					BubbleView.AddBubble (Localization.Get (324), PeopleView.CurrentView.transform);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Work.Add does the assignment. The labor view is refreshed as well because an assignment
		/// changes the people shown there.
		/// </summary>
		public void DoExplore ()
		{
			Explore explore = exploreView.CurrentModel;
			Person person = PeopleView.CurrentModel;
			Work.Add (explore, person);
			ExploreView.Refresh ();
			LaborView.Refresh ();
			OnPersonWorkAssign.Invoke ();
		}

		#region FORAGE
		/// <summary>
		/// A forage with consumables is sent right away and the person is selected again in the
		/// people group. Other forages wait for the regular send in UpdateSeconds.
		/// </summary>
		public void DoForage ()
		{
			Forage f = forageView.CurrentModel;
			Person p = peopleView.CurrentModel;
			Work.Add (f, p);
			ForageView.Refresh ();
			LaborView.Refresh ();
			if (f.HasConsumables ()) {
				Work.Send (f);
				PeopleView.Group.Select (p);
			}
			OnPersonWorkAssign.Invoke ();
		}
		/// <summary>
		/// Checks payment, then busy state, the person's ability, and whether a tool or hat can be
		/// equipped. For consumable forages it caps the assigned people at NumOfConsumables: for
		/// example, with 2 consumables and 2 people assigned, a third is refused. A person with
		/// charges is refused, and so is a Mech or a person lacking a skill with a non-zero
		/// maximum, for each skill modifier of a buff item.
		/// </summary>
		public bool TryToForage ()
		{ 
			if (object.ReferenceEquals (peopleView.CurrentModel, null)) {
				return false;
			}
			if (object.ReferenceEquals (forageView.CurrentModel, null)) {
				return false;
			}
			if (useTutorial) {
				if (!TutorialCanDeploy (forageView.CurrentModel, peopleView.CurrentModel)) {
					ForageView.HandleView.BounceBack ();
					return false;
				}
			}
			Forage forage = ForageView.CurrentModel;
			Person person = PeopleView.CurrentModel;
			if (LocationExtension.IsPayed (forage) || LocationExtension.CanPay (forage)) {
				//Goto search
			} else {
				ForageView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (323), PeopleView.CurrentView.transform);
				return false;
			}
			if (LocationExtension.IsBusyWorking (forage)) {
				ForageView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (321), PeopleView.CurrentView.transform);
				return false;
			} else if (!PersonExtension.CanForage (peopleView.CurrentModel)) {
				ForageView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (320), PeopleView.CurrentView.transform);
				return false;
			} else if (forageView.CurrentModel.ItemAmount.Item is Tool && !peopleView.CurrentModel.Equipment.CanEquipTool) {
				ForageView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (325), PeopleView.CurrentView.transform);
				return false;
			} else if (forageView.CurrentModel.ItemAmount.Item is Hat && !peopleView.CurrentModel.Equipment.CanEquipHat) {
				ForageView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (325), PeopleView.CurrentView.transform);
				return false;
			} else if (forage.HasConsumables ()) {
				if (LocationExtension.IsOccupied (forage) && forage.Assignment.People.Count >= forage.NumOfConsumables ()) {
					ForageView.HandleView.BounceBack ();
					BubbleView.AddBubble (Localization.Get (326), PeopleView.CurrentView.transform);
					return false;
				} else if (PersonExtension.HasCharges (peopleView.CurrentModel)) {
					ForageView.HandleView.BounceBack ();
					BubbleView.AddBubble (Localization.Get (320), PeopleView.CurrentView.transform);
					return false;
				} else {
					Buff buff = forageView.CurrentModel.ItemAmount.Item as Buff;
					if (buff != null) {
						foreach (var modifier in buff.Modifiers) {
							SkillModifier skillModifier = modifier as SkillModifier;
							if (skillModifier != null) {
								if (person is DriftwoodIsland.Data.Mech) {
									ForageView.HandleView.BounceBack ();
									BubbleView.AddBubble (Localization.Get (325), PeopleView.CurrentView.transform);
									return false;
								} else {
									Skill skill = PersonExtension.FindSkill (PeopleView.CurrentModel, skillModifier.Type);
									if (skill == null || Mathf.Approximately (skill.Max, 0)) {
										ForageView.HandleView.BounceBack ();
										BubbleView.AddBubble (Localization.Get (320), PeopleView.CurrentView.transform);
										return false;
									}
								}
							}
						}
					}
				}
			}
			return true;
		}
		#endregion
		#region LABOR
		public void DoLabor ()
		{
			Location label = laborView.CurrentModel;
			Person person = peopleView.CurrentModel;
			Work.Add (label, person);
			LaborView.Refresh ();
			OnPersonWorkAssign.Invoke ();
		}
		/// <summary>
		/// When CanLabor fails, a bird dropped on a non-birdcage labor, or a non-bird on a
		/// birdcage, gets its own bubble. Other failures only bounce back. Capacity example: Limit
		/// 3 with 3 people assigned and Unlimited false is refused.
		/// </summary>
		public bool TryToLabor ()
		{
			if (object.ReferenceEquals (peopleView.CurrentModel, null)) {
				return false;
			}
			if (object.ReferenceEquals (laborView.CurrentModel, null)) {
				return false;
			}
			if (useTutorial) {
				if (!TutorialCanDeploy (laborView.CurrentModel, peopleView.CurrentModel)) {
					LaborView.HandleView.BounceBack ();
					return false;
				}
			}
			Labor label = LaborView.CurrentModel;
			if (!PersonExtension.CanLabor (peopleView.CurrentModel, laborView.CurrentModel)) {
				Person pe = PeopleView.CurrentModel;
				if (pe is DriftwoodIsland.Data.Bird && label.Type != LaborType.BirdCage) {
					BubbleView.AddBubble (Localization.Get (575), PeopleView.CurrentView.transform);
				} else if (!(pe is DriftwoodIsland.Data.Bird) && label.Type == LaborType.BirdCage) {
					BubbleView.AddBubble (Localization.Get (576), PeopleView.CurrentView.transform);
				} else if (pe is DriftwoodIsland.Data.Mech && label.Type == LaborType.Mechanism) {
				}
				LaborView.HandleView.BounceBack ();
				return false;
			} else if (LocationExtension.IsPayed (label) || LocationExtension.CanPay (label)) {
				//Goto search
			} else {
				LaborView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (323), PeopleView.CurrentView.transform);
				return false;
			}
			if (label.Assignment != null) {
				if (label.Assignment.People != null) {
					if (label.Limit <= label.Assignment.People.Count && !label.Unlimited) {
						LaborView.HandleView.BounceBack ();
						BubbleView.AddBubble (Localization.Get (327), PeopleView.CurrentView.transform);
						return false;
					}
				}
			}
			return true;
		}
		#endregion
		#region BUILD
		public void DoBuild ()
		{
			Build build = buildView.CurrentModel;
			Person person = peopleView.CurrentModel;
			Work.Add (build, person);
			BuildView.Refresh ();
			LaborView.Refresh ();
			OnPersonWorkAssign.Invoke ();
		}
		/// <summary>
		/// The "build_collection" location is refused with no feedback. Busy, full and
		/// unable-person cases give bubbles. An unaffordable cost opens the missing view, and adds
		/// a 2.5 second toast only when the build has a non-empty cost list that cannot be bought.
		/// </summary>
		public bool TryToBuild ()
		{
			if (object.ReferenceEquals (peopleView.CurrentModel, null)) {
				return false;
			}
			if (object.ReferenceEquals (buildView.CurrentModel, null)) {
				return false;
			}
			if (useTutorial) {
				if (!TutorialCanDeploy (buildView.CurrentModel, peopleView.CurrentModel)) {
					BuildView.HandleView.BounceBack ();
					return false;
				}
			}
			Build build = BuildView.CurrentModel;
			if (build == null) {
				return false;
			}
			if (build.Id == "build_collection") {
				return false;
			}
			if (LocationExtension.IsBusyWorking (build)) {
				BuildView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (328), PeopleView.CurrentView.transform);
				return false;
			} else if (build.Amount.IsFull ()) {
				BuildView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (329), PeopleView.CurrentView.transform);
				return false;
			} else if (!PersonExtension.CanBuild (peopleView.CurrentModel)) {
				BuildView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (320), PeopleView.CurrentView.transform);
				return false;
			}

			if (LocationExtension.IsPayed (build) || LocationExtension.CanPay (build)) {
				//Goto search
			} else {
				MissingInfo missing = MissingManager.instance.Buy (build);
				if (!missing.canBuy && build.Cost != null && build.Cost.Count > 0) {
					//toast not enough resources
					ToastView.instance.AddToast (Localization.Get (166), 2.5f);
				}
				MissingView.instance.Show (missing);
				BuildView.HandleView.BounceBack ();
				BubbleView.AddBubble (Localization.Get (323), PeopleView.CurrentView.transform);
				return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Passes true so the synchronous path in Save writes the data and registers notifications
		/// before exit.
		/// </summary>
		public void OnApplicationQuit ()
		{
			Save (true);
		}

		void HandleInternetReachability ()
		{
			StopCoroutine ("ServerTimeEnforcer");
			StartCoroutine ("ServerTimeEnforcer");
		}

		/// <summary>
		/// Waits, with no time limit, for the PlayFab connection to exist. If Hourglass can check
		/// and the connection isn't logged in, it triggers Facebook initialisation and waits for
		/// login. A logged-in connection requests server time and waits until it is available.
		/// Otherwise local UTC time is enforced. Both paths end in ContinueGame, which sets
		/// isReady.
		/// </summary>
		IEnumerator ServerTimeEnforcer ()
		{
			Log.log (this, "first, check playfab");
			//wait at least the facebook connection is buily and the Awake funciton in load, it is because the order is not gurantted.
			yield return new WaitUntil (() => SocialManager.GetConnection<PlayfabConnection> () != null);
			PlayfabConnection connection = SocialManager.GetConnection<PlayfabConnection> ();
			Log.log (this, "we have the connection");
			if (connection != null && Hourglass.CanCheck) {
				if (!connection.IsLoggedIn) {
					Log.log (this, "try to init social");
					FacebookConnection facebook = SocialManager.GetConnection<FacebookConnection> ();
					if (facebook != null)
						facebook.OnFacebookInit ();
					Log.log (this, "wait until logged in");
					yield return new WaitUntil (() => connection.IsLoggedIn);
				}
			}
			if (connection != null && connection.IsLoggedIn) {
				Log.log (this, "get time from playfab");
				connection.GetTime ();

				yield return new WaitUntil (IsServerTimeAvailable);

				ContinueGame ();
			} else {
				Hourglass.EnforceServerTime (false, DateTime.UtcNow);

				ContinueGame ();
			}
			yield return null;
		}

		void IgnoreServerTime ()
		{
			Hourglass.EnforceServerTime (true, DateTime.UtcNow);
		}

		/// <summary>
		/// Clearing isReady pauses Update, UpdateSeconds and SaveAsync until a ServerTimeEnforcer
		/// run calls ContinueGame again.
		/// </summary>
		void InvalidateServerTime ()
		{
			isReady = false;
			Hourglass.Invalidate ();
		}

		/// <summary>
		/// Also requires IsLoaded, so the wait holds until Begin has run even if the time arrives
		/// sooner.
		/// </summary>
		bool IsServerTimeAvailable ()
		{
			return IsLoaded && Hourglass.IsChecked;
		}

		/// <summary>
		/// Pausing saves at once on the main thread. Resuming refocuses the explore view on its
		/// current location once the game is ready.
		/// </summary>
		void OnApplicationPause (bool pause)
		{
			if (pause) {
				Save (pause);
			} else {
			}
			if (!pause) {
				if (IsReady) {
					if (ExploreView.CurrentModel != null) {
						ExploreView.Focus (ExploreView.CurrentModel);
					}
				}
			}
		}
		void OnApplicationFocus (bool focusStatus)
		{
			if (focusStatus) {
				if (IsReady) {
					if (ExploreView.CurrentModel != null) {
						ExploreView.Focus (ExploreView.CurrentModel);
					}
				}	
			}
		}

		System.DateTime lastSavedTime;

		/// <summary>
		/// Shared by Save and AsyncSaveTask, so the two cloning steps of GameData do not run at the
		/// same time.
		/// </summary>
		readonly object asyncTaskLock = new object ();
		/// <summary>
		/// Notifications are cleared on every call, and registered again only when pausing. Only a
		/// pause call with loaded data writes anything, and only to the local save, not to the
		/// remote connection. A save already running makes the call return after the notification
		/// step.
		/// </summary>
		public void Save (bool pause)
		{
			Notifications.ClearAllNotifications ();
			Notifications.CancelAllLocalNotifications ();

			if (pause) {
				Notifications.RegisterNotifications ();
			}
			if (IsSaving) {
				return;
			}
			if (pause && Collection.IsGameDataLoaded) {
				isSaving = true;
				lastSavedTime = System.DateTime.UtcNow;
				if (DialogGarden.instance != null) {
					DialogGarden.instance.Save ();
				}

				if (DialogGardenWinter.instance != null) {
					DialogGardenWinter.instance.Save ();
				}
				
				byte[] byteData = null;
				GameData gd = null;
				lock (asyncTaskLock) {
					try {
						// Serializing a clone keeps BeforeSerialize and the serializer off the
						// live GameData. A failed clone is reported to Crashlytics and isSaving is
						// released so later saves can run.
						gd = Collection.SaveLoad.DeepClone (Collection.GameData);
					} catch (Exception ex) {
						Crashlytics.RecordCustomException ("DeepClone of GameData", ex.Message, ex.StackTrace);
						gd = null;
						Debug.LogWarning ("DeepClone error");
						isSaving = false;
						return;
					}
				}

				using (var stream = new System.IO.MemoryStream ()) {
				
					Collection.Factory.BeforeSerialize (gd);
					try {
						Collection.SaveLoad.Serializer.Serialize (stream, gd);
						byteData = stream.ToArray ();
					} catch (Exception ex) {
						Crashlytics.RecordCustomException ("Serialize GameData to byteArray", ex.Message, ex.StackTrace);
						isSaving = false;
						return;
					}
				}
				if (byteData != null && byteData.Length > 0) {

					Collection.SaveLoad.SaveGame (byteData);
				} else {
					Crashlytics.Log ("Game.AsyncSaveTask, byteData length :" + ((byteData != null) ? byteData.Length.ToString () : "null"));
					isSaving = false;
				}
				isSaving = false;
			}
		}
		/// <summary>
		/// An isSaving flag older than 2 seconds is treated as stale and cleared. For example, a
		/// flag set 3 s before is reset. Saving also requires loaded and ready state and a checked
		/// Hourglass. The garden dialogs save here on the main thread before the coroutine starts.
		/// </summary>
		public void SaveAsync ()
		{
			if (isSaving) {
				if ((System.DateTime.UtcNow - lastSavedTime).TotalSeconds > 2) {
					isSaving = false;
				}
			}
			if (!isLoaded || !IsReady || IsSaving || !Hourglass.IsChecked) {
				Log.log (this, "We are forbidden to save a game at this time");
				return;
			}
			if (Collection.IsGameDataLoaded) {
				lastSavedTime = System.DateTime.UtcNow;

				if (DialogGarden.instance != null) {
					DialogGarden.instance.Save ();
				}
				if (DialogGardenWinter.instance != null) {
					DialogGardenWinter.instance.Save ();
				}

				StartCoroutine (AsyncSaveCoroutine ());
			}
		}
		/// <summary>
		/// Checks isSaving again in case a save started after SaveAsync looked. The CielaSpike
		/// StartCoroutineAsync runs AsyncSaveTask as a task, and this coroutine waits for it before
		/// clearing the flag and stamping the time.
		/// </summary>
		IEnumerator AsyncSaveCoroutine ()
		{
			if (isSaving) {
				yield break;
			}
			isSaving = true;
			Task asyncTask;
			this.StartCoroutineAsync (AsyncSaveTask (), out asyncTask);
			yield return StartCoroutine (asyncTask.Wait ());
			isSaving = false;
			lastSavedTime = System.DateTime.UtcNow;
		}
		/// <summary>
		/// Runs off the main thread until JumpToUnity. The clone is taken on the Unity thread, and
		/// only serialization and encoding happen off it.
		/// </summary>
		IEnumerator AsyncSaveTask ()
		{
			byte[] byteData = null;
			string encoded = null;
			GameData gd = null;

			// Switches to the Unity main thread so the clone is taken where the rest of the game
			// changes GameData.
			yield return Ninja.JumpToUnity;
			lock (asyncTaskLock) {
				try {
					gd = Collection.SaveLoad.DeepClone (Collection.GameData);
				} catch (Exception ex) {
					Crashlytics.RecordCustomException ("DeepClone of GameData", ex.Message, ex.StackTrace);
					gd = null;
					Debug.LogWarning ("DeepClone error");
					isSaving = false;
					yield break;
				}
			}
			// Returns to the background thread for serializing and encoding, which don't need the
			// Unity API.
			yield return Ninja.JumpBack;

			using (var stream = new System.IO.MemoryStream ()) {

				Collection.Factory.BeforeSerialize (gd);
				try {
					Collection.SaveLoad.Serializer.Serialize (stream, gd);
					byteData = stream.ToArray ();
					encoded = Collection.SaveLoad.Encode (byteData);
				} catch (Exception ex) {
					Crashlytics.RecordCustomException ("Serialize GameData to byteArray", ex.Message, ex.StackTrace);
					isSaving = false;
					yield break;
				}
			}
			// Back on the main thread for the local write and the connection call. The remote save
			// is attempted only with a non-empty encoded string and when the connection reports
			// CanSave.
			yield return Ninja.JumpToUnity;
			if (byteData != null && byteData.Length > 0) {
				Collection.SaveLoad.SaveGame (byteData);

				var connection = SocialManager.GetConnection<PlayfabConnection> ();
				if (!string.IsNullOrEmpty (encoded) && connection.CanSave) {
					connection.SaveGame (encoded);
				}
			} else {
				Crashlytics.Log ("Game.AsyncSaveTask, byteData length :" + ((byteData != null) ? byteData.Length.ToString () : "null"));
				isSaving = false;
			}
			isSaving = false;
			yield return null;
		}

		/// <summary>
		/// A coroutine that closes whichever of the four dial views are open and then yields one
		/// frame.
		/// </summary>
		public static IEnumerator CloseToMain ()
		{
			if (ExploreView.IsOpen) {
				ExploreView.Close ();
			}
			if (BuildView.IsOpen) {
				BuildView.Close ();
			}
			if (ForageView.IsOpen) {
				ForageView.Close ();
			}
			if (LaborView.IsOpen) {
				LaborView.Close ();
			}
			yield return null;
		}

		/// <summary>
		/// Refreshes the dial views and the resource, camp, shop and rehab views. The people and
		/// parts views are not refreshed here.
		/// </summary>
		public void Refresh ()
		{
			ExploreView.Refresh ();
			ForageView.Refresh ();
			BuildView.Refresh ();
			LaborView.Refresh ();
			ResourcesView.Refresh ();
			CampView.Refresh ();
			ShopView.Refresh ();
			RehabView.Refresh ();
		}
		IEnumerator _assign;
		IEnumerator _updateSeconds;

		/// <summary>
		/// Maps each changed data object to the views that show it, and null entries match no type.
		/// Example: a Resource adds the build, explore and resources views. A Person adds the
		/// people, rehab and shop views. The HashSet removes duplicates, and the result's order is
		/// not fixed by this code.
		/// </summary>
		public static System.Collections.Generic.List<BasicView> GetGroupsToBeRefreshed (System.Collections.Generic.List<DriftwoodIsland.Data.Base> targets)
		{
			System.Collections.Generic.HashSet<BasicView> groupList = new System.Collections.Generic.HashSet<BasicView> ();
			foreach (var target in targets) {
				if (target is DriftwoodIsland.Data.Location) {
					if (target is DriftwoodIsland.Data.Explore) {
						groupList.Add (ExploreView);
					} else if (target is DriftwoodIsland.Data.Forage) {
						groupList.Add (ForageView);
					} else if (target is DriftwoodIsland.Data.Build) {
						groupList.Add (BuildView);
					} else if (target is DriftwoodIsland.Data.Labor) {
						groupList.Add (LaborView);
					}
				} else if (target is DriftwoodIsland.Data.Person) {
					groupList.Add (PeopleView);
					groupList.Add (RehabView);
					groupList.Add (ShopView);
				} else if (target is DriftwoodIsland.Data.Item) {
					groupList.Add (BuildView);
					groupList.Add (ExploreView);
					if (target is DriftwoodIsland.Data.Resource) {
						groupList.Add (ResourcesView);
					} else if (target is DriftwoodIsland.Data.Part) {
						groupList.Add (PartsView);
					} else {
						groupList.Add (ForageView);
					}
				} else if (target is DriftwoodIsland.Data.ShopItem) {
					groupList.Add (ShopView);
				}
			}
			System.Collections.Generic.List<BasicView> results = new System.Collections.Generic.List<BasicView> (groupList.Count);
			foreach (var group in groupList) {
				results.Add (group);
			}
			return results.Distinct ().ToList ();
		}

		WaitForSeconds _updateSecondsWait = new WaitForSeconds (1f);
		/// <summary>
		/// Stops the loop from an earlier enable before starting a new one, so only one
		/// UpdateSeconds runs.
		/// </summary>
		void OnEnable ()
		{
			if (_updateSeconds != null) {
				StopCoroutine (_updateSeconds);	
				_updateSeconds = null;
			}
			StartCoroutine (_updateSeconds = UpdateSeconds ());
		}

		/// <summary>
		/// Gate for each UpdateSeconds step: no save running, the game ready, time checked and
		/// LaborManager done.
		/// </summary>
		bool CheckIsReady ()
		{
			return !IsSaving && IsReady && Hourglass.IsChecked && LaborManager.Done;
		}

		/// <summary>
		/// Each pass waits for CheckIsReady. If the people view asks for a send, all work is sent
		/// and ticked, analytics are told and a save starts. Otherwise work just ticks. Then it
		/// waits one second, so passes are at least a second apart.
		/// </summary>
		IEnumerator UpdateSeconds ()
		{
			WaitUntil _waitUntil = new WaitUntil (CheckIsReady);
			while (true) {
				yield return _waitUntil;
				if (PeopleView.ShouldSend ()) {
					Work.SendAll ();
					Work.Tick ();
					AnalyticsManager.TasksStart ();
					SaveAsync ();
					PeopleView.ResetSend ();
					_assign = null;
				} else if (Collection.GameData != null && IsReady && !IsSaving) {
					
					Work.Tick ();
				}

				yield return _updateSecondsWait;
			}
		}

		void Update ()
		{
			if (!IsLoaded) {
				return;
			}
			// Hourglass ticks as soon as data is loaded, even before the game is ready.
			Hourglass.Tick ();
			if (!IsReady) {
				return;
			}
			// With the tutorial in use it drives the flow. Otherwise every dial view has UseEmpty
			// set to true.
			if (useTutorial && Tutorial != null) {
				Tutorial.Process ();
			} else {
				if (!ExploreView.UseEmpty) {
					ExploreView.UseEmpty = true;
				}
				if (!ForageView.UseEmpty) {
					ForageView.UseEmpty = true;
				}
				if (!BuildView.UseEmpty) {
					BuildView.UseEmpty = true;
				}
				if (!LaborView.UseEmpty) {
					LaborView.UseEmpty = true;
				}
			}

			// The Escape key, which Unity also reports for the Android back button, goes back
			// through navigation.
			if (Input.GetKeyDown (KeyCode.Escape)) {
				Navigation.Back ();
			}
		}
	}
}
