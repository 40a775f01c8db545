using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	/// <summary>
	/// The island map as the explore dial at the top: one spot per explore at its map slot (the
	/// hunt and the friends' islands get their own spots), the handle of the selected spot, the
	/// live event timers and the fog over the event parts of the map. Opening slides the map down.
	/// </summary>
	public class ExploreMapView : VerticalDialView<Explore, ExploreView>
	{
		[SerializeField]
		protected ExploreHandleView handleView;

		[SerializeField]
		protected Image mapImage;

		[SerializeField]
		protected FogOfWar fogOfWar;

		[Header("Live Events")]
		[SerializeField]
		protected HalloweenTimer halloweenTimer;
		[SerializeField]
		protected WinterTimer winterTimer;
		[SerializeField]
		protected ChristmasTimer christmasTimer;
		[SerializeField]
		protected ValentinesTimer valentinesTimer;

		private HashSet<LiveEventTrigger> liveEvents = new HashSet<LiveEventTrigger>();

		#region Public Methods

		public override void Init()
		{
			base.Init();
			handleStartDistance = -2f;
			handleEndDistance = -132f;
			handleHiddenDistance = 100f;
			dialStartDistance = 0f;
			dialEndDistance = -130f;
		}

		/// <summary>
		/// The wants of the friends' islands live in the cookbook, so they are registered again on
		/// every load.
		/// </summary>
		public override void Load()
		{
			base.Load();

			List<FriendExplore> friendExplores = Collection.GetGroup<FriendExplore>("explore");
			if (friendExplores != null) {
				foreach (FriendExplore explore in friendExplores) {
					ExploreHelper.UpdateFriendExplore(explore);
				}
			}
			if (SocialManager.instance != null) {
				SocialManager.instance.onFriendsUpdate.RemoveListener(OnFriendsUpdate);
				SocialManager.instance.onFriendsUpdate.AddListener(OnFriendsUpdate);
			}
		}

		public void SetLiveEvent(HalloweenLiveEvent liveEvent)
		{
			halloweenTimer.SetData(liveEvent.LiveEvent.Start, liveEvent.LiveEvent.End, liveEvent.IsActive(), liveEvent.IsComplete());
			UpdateFog(liveEvent);
		}

		public void SetLiveEvent(WinterLiveEvent liveEvent)
		{
			winterTimer.SetData(liveEvent);
			UpdateFog(liveEvent);
		}

		public void SetLiveEvent(ChristmasLiveEvent liveEvent)
		{
			christmasTimer.SetData(liveEvent);
			UpdateFog(liveEvent);
		}

		public void SetLiveEvent(ValentinesLiveEvent liveEvent)
		{
			valentinesTimer.SetData(liveEvent);
			UpdateFog(liveEvent);
		}

		/// <summary>
		/// Shows the part of the map around a location in the target: the map texture, cut to a
		/// window of the target's size centred on the location's slot.
		/// </summary>
		public void SnapshotThumb(string locationId, RawImage target)
		{
			Explore explore = Collection.GetObject<Explore>(locationId);
			if (explore == null || mapImage.sprite == null) {
				return;
			}
			Slot slot = explore.GetSlotBySlotId();
			if (slot == null) {
				return;
			}
			Rect map = mapImage.rectTransform.rect;
			Vector2 mapPosition = mapImage.rectTransform.anchoredPosition;
			Rect thumb = target.rectTransform.rect;

			// Slots and map share the container, so the slot's place on the map is its position
			// less the map's lower left corner, in parts of the map size.
			float width = Mathf.Min(1f, thumb.width / map.width);
			float height = Mathf.Min(1f, thumb.height / map.height);
			float x = (slot.PosX - mapPosition.x - map.xMin) / map.width - width / 2f;
			float y = (slot.PosY - mapPosition.y - map.yMin) / map.height - height / 2f;

			target.texture = mapImage.sprite.texture;
			target.uvRect = new Rect(Mathf.Clamp(x, 0f, 1f - width), Mathf.Clamp(y, 0f, 1f - height), width, height);
		}

		/// <summary>
		/// Scrolls the map so the spot is in the middle.
		/// </summary>
		public override void Focus(Explore model)
		{
			base.Focus(model);
			ExploreView view = model != null ? Get(model) : null;
			if (view == null || scrollRect == null) {
				return;
			}
			scrollRect.velocity = Vector2.zero;
			scrollRect.content.DOKill();
			scrollRect.content.DOAnchorPos(-(view.transform as RectTransform).anchoredPosition, 0.25f).SetEase(Ease.InOutSine);
		}

		#endregion

		#region Logic

		protected override bool VisibiltyChecker(Explore model)
		{
			return !model.IsLocked() && !model.IsBlacklisted();
		}

		/// <summary>
		/// A saved spot that is still on the map stays selected; otherwise the first spot is.
		/// </summary>
		protected override void AutoSelect()
		{
			Explore model = LoadCurrent();
			if (model != null && !viewList.Exists(view => view.Model == model)) {
				model = null;
			}
			if (model == null && viewList.Count > 0) {
				model = viewList[0].Model;
			}
			if (model != currentModel || (model != null && Get(model) != null && !Get(model).Selected)) {
				Select(model);
			}
		}

		/// <summary>
		/// The hunt and the friends' islands have their own spot prefabs.
		/// </summary>
		public override void Add(Explore model)
		{
			if (modelToViewDictionary.ContainsKey(model)) {
				return;
			}
			string prefabName = groupViewName;
			if (model is HuntExplore) {
				prefabName = "HuntItemView";
			} else if (model is FriendExplore) {
				prefabName = "FriendItemView";
			}
			ExploreView view = PoolManager.Pools["views"].Spawn(prefabName, containerTransform).GetComponent<ExploreView>();
			view.gameObject.SetActive(VisibiltyChecker(model));
			view.Init();
			view.Model = model;
			view.transform.localScale = Vector2.one;
			modelToViewDictionary.Add(model, view);

			FriendItemView friendView = view as FriendItemView;
			if (friendView != null) {
				FriendConnection friend = FindFriend(model);
				if (friend != null) {
					friendView.Connection = friend;
				}
			}
		}

		FriendConnection FindFriend(Explore model)
		{
			if (SocialManager.instance == null) {
				return null;
			}
			return SocialManager.GetFriends().Find(friend => ExploreHelper.GenerateId(friend) == model.Id);
		}

		/// <summary>
		/// Each friend whose progress the friends server holds gets an island next to the friend's
		/// latest location; an island that exists gets the friend's new data.
		/// </summary>
		void OnFriendsUpdate(FriendConnection connection)
		{
			if (!Collection.IsGameDataLoaded || SocialManager.instance == null) {
				return;
			}
			foreach (FriendConnection friend in SocialManager.GetFriends()) {
				if (friend.locations == null || friend.locations.Length == 0) {
					continue;
				}
				string id = ExploreHelper.GenerateId(friend);
				if (Collection.GetObject(id) == null) {
					ExploreHelper.GenerateFriendExplore(friend);
					Place(Collection.GetObject<FriendExplore>(id), friend);
				}
				FriendExplore explore = Collection.GetObject<FriendExplore>(id);
				FriendItemView view = explore != null ? Get(explore) as FriendItemView : null;
				if (view != null) {
					view.Connection = friend;
				}
			}
			Refresh();
		}

		/// <summary>
		/// Takes a free map slot around the friend's latest explore known here, or else around the
		/// first unlocked explore of the map that has one free.
		/// </summary>
		void Place(FriendExplore explore, FriendConnection friend)
		{
			Map map = Collection.CookBook.Map;
			List<Explore> candidates = new List<Explore>();
			if (friend.locations != null) {
				for (int i = friend.locations.Length - 1; i >= 0; i--) {
					Explore location = Collection.GetObject<Explore>(friend.locations[i]);
					if (location != null) {
						candidates.Add(location);
					}
				}
			}
			candidates.AddRange(Collection.GetGroup<Explore>("explore").Where(location => location.Generated == null && !location.IsLocked()));

			foreach (Explore location in candidates) {
				Slot target = location.GetSlotByOwnerId();
				if (target == null) {
					continue;
				}
				List<Slot> free = map.GetFreeSlotsAroundTarget(target, 150f);
				if (free.Count > 0) {
					free[Random.Range(0, free.Count)].SetOwner(explore);
					return;
				}
			}
		}

		/// <summary>
		/// The fog stays while any live event shown here keeps its part of the map hidden.
		/// </summary>
		void UpdateFog(LiveEventTrigger liveEvent)
		{
			liveEvents.Add(liveEvent);
			bool fog = liveEvents.Any(trigger => trigger.HasFogOfWar());
			if (fogOfWar.gameObject.activeSelf != fog) {
				fogOfWar.gameObject.SetActive(fog);
			}
		}

		#endregion

		#region MonoBehaviour

		protected override void Awake()
		{
			bgo = handleView;
			dialView = this;
			scrollRect = scrollTransform.GetComponent<ScrollRect>();
			base.Awake();
		}

		#endregion

		#region Events

		protected override void OnHandleDown(PointerEventData data)
		{
			// The map does not open over another dial, or while the tutorial forbids it.
			if (Game.ForageView.IsOpen || Game.LaborView.IsOpen || Game.BuildView.IsOpen) {
				return;
			}
			if (!Game.Instance.TutorialCanOpen("explore")) {
				return;
			}
			base.OnHandleDown(data);
		}

		#endregion

		#region Open & Close

		protected override IEnumerator OpenDialAnimation()
		{
			rectTransform.DOKill();
			rectTransform.DOAnchorPosY(dialEndDistance, durationDialShow).SetEase(Ease.OutQuart);
			handleTransform.DOKill();
			handleTransform.DOAnchorPosY(handleEndDistance, durationDialShow).SetEase(Ease.OutQuart);
			yield return new WaitForSeconds(durationDialShow);
			yield return StartCoroutine(base.OpenDialAnimation());
		}

		protected override IEnumerator CloseDialAnimation()
		{
			rectTransform.DOKill();
			rectTransform.DOAnchorPosY(dialStartDistance, durationDialHide).SetEase(Ease.OutQuart);
			handleTransform.DOKill();
			handleTransform.DOAnchorPosY(handleStartDistance, durationDialHide).SetEase(Ease.OutQuart);
			yield return new WaitForSeconds(durationDialHide);
			yield return StartCoroutine(base.CloseDialAnimation());
		}

		protected override IEnumerator OpenHandleAnimation()
		{
			handleTransform.DOKill();
			handleTransform.DOAnchorPosY(handleStartDistance, durationHandleShow).SetEase(Ease.OutBack);
			yield return new WaitForSeconds(durationHandleShow);
			yield return StartCoroutine(base.OpenHandleAnimation());
		}

		protected override IEnumerator CloseHandleAnimation()
		{
			handleTransform.DOKill();
			handleTransform.DOAnchorPosY(handleHiddenDistance, durationHandleHide).SetEase(Ease.OutQuart);
			yield return new WaitForSeconds(durationHandleHide);
			yield return StartCoroutine(base.CloseHandleAnimation());
		}

		protected override IEnumerator OpenEmptyAnimation()
		{
			if (HandleView.EmptyHandle != null) {
				if (!HandleView.EmptyHandle.gameObject.activeSelf) {
					HandleView.EmptyHandle.gameObject.SetActive(true);
				}
				HandleView.EmptyHandle.rectTransform.DOKill();
				HandleView.EmptyHandle.rectTransform.DOAnchorPosY(handleStartDistance, durationHandleShow).SetEase(Ease.OutBack);
			}
			yield return StartCoroutine(base.OpenEmptyAnimation());
		}

		protected override IEnumerator CloseEmptyAnimation()
		{
			if (HandleView.EmptyHandle != null) {
				HandleView.EmptyHandle.rectTransform.DOKill();
				HandleView.EmptyHandle.rectTransform.DOAnchorPosY(handleHiddenDistance, durationHandleHide).SetEase(Ease.OutQuart);
			}
			yield return new WaitForSeconds(durationHandleHide);
			if (HandleView.EmptyHandle != null && HandleView.EmptyHandle.gameObject.activeSelf) {
				HandleView.EmptyHandle.gameObject.SetActive(false);
			}
			yield return StartCoroutine(base.CloseEmptyAnimation());
		}

		#endregion
	}
}
