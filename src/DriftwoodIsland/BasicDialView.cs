using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// A group of locations shown as a dial with a handle. The handle shows the selected location
	/// (or the empty handle when nothing is selected and UseEmpty is set); pressing it opens or
	/// closes the dial. Opening, closing and the handle moves are requested by flags and run by
	/// Tick, one coroutine each for the dial, the handle and the empty handle, so the subclasses
	/// only supply the animations.
	/// </summary>
	public class BasicDialView<T, U> : BasicGroupView<T, U> where T : Location where U : BasicLocationView<T>
	{
		#region Inspector Properties

		[SerializeField] protected RectTransform scrollTransform;
		[SerializeField] protected RectTransform handleTransform;
		[SerializeField] protected Sprite fullSprite;
		[SerializeField] protected Sprite iconSprite;

		#endregion

		#region Custom Properties

		protected ScrollRect scrollRect;
		// Set by the subclasses in Awake, before base.Awake: the dial itself and its handle view.
		protected BasicDialView<T, U> dialView;
		protected BasicHandleView<T> bgo;

		protected float dialStartDistance;
		protected float dialEndDistance;
		protected float dialHiddenDistance;
		protected float handleStartDistance;
		protected float handleEndDistance;
		protected float handleHiddenDistance;

		protected float durationDialShow;
		protected float durationDialHide;
		protected float durationHandleShow;
		protected float durationHandleHide;

		protected float delayDialHide;
		protected float delayHandleShow;
		protected float delayHandleHide;
		protected float delayEmptyShow;
		protected float delayEmptyHide;

		protected bool isDialOpen;
		protected bool isDialClosed = true;
		protected bool isHandleOpen;
		protected bool isHandleClosed = true;
		protected bool isEmptyOpen;
		protected bool isEmptyClosed = true;
		protected bool isDialDraging;

		protected bool tryToOpenDial;
		protected bool tryToCloseDial;
		protected bool tryToOpenHandle;
		protected bool tryToCloseHandle;
		protected bool tryToOpenEmpty;
		protected bool tryToCloseEmpty;

		protected bool useEmpty;

		Coroutine dialCoroutine;
		Coroutine handleCoroutine;
		Coroutine emptyCoroutine;

		#endregion

		#region Accessors

		public BasicHandleView<T> HandleView {
			get { return bgo; }
		}

		/// <summary>
		/// True from the start of the opening until the start of the closing.
		/// </summary>
		public bool IsOpen {
			get { return isDialOpen; }
		}

		/// <summary>
		/// Whether the empty handle shows while nothing is selected. The tutorial keeps it off.
		/// </summary>
		public bool UseEmpty {
			get { return useEmpty; }
			set { useEmpty = value; }
		}

		public Sprite FullSprite {
			get { return fullSprite; }
		}

		public Sprite IconSprite {
			get { return iconSprite; }
		}

		#endregion

		#region MonoBehaviour

		protected override void Awake()
		{
			base.Awake();

			if (bgo != null) {
				bgo.onDown += OnHandleDown;
			}
			if (scrollRect != null) {
				scrollRect.onValueChanged.AddListener(OnScrollValueChange);
			}
		}

		protected virtual void Update()
		{
			// Nothing moves before the game is ready, like every other tick.
			if (!Game.IsReady) {
				return;
			}
			Tick();
		}

		#endregion

		#region Public Methods

		public override void Init()
		{
			base.Init();

			if (bgo != null) {
				bgo.Init();
			}

			isDialOpen = false;
			isDialClosed = true;
			isHandleOpen = false;
			isHandleClosed = true;
			isEmptyOpen = false;
			isEmptyClosed = true;
			isDialDraging = false;

			tryToOpenDial = false;
			tryToCloseDial = false;
			tryToOpenHandle = false;
			tryToCloseHandle = false;
			tryToOpenEmpty = false;
			tryToCloseEmpty = false;

			durationDialShow = 0.4f;
			durationDialHide = 0.3f;
			durationHandleShow = 0.4f;
			durationHandleHide = 0.3f;

			delayDialHide = 0;
			delayHandleShow = 0.1f;
			delayHandleHide = 0.3f;
			delayEmptyShow = delayHandleHide + durationHandleHide;
			delayEmptyHide = 0;
		}

		public override void Open()
		{
			if (isDialOpen || tryToOpenDial) {
				return;
			}
			tryToOpenDial = true;
			tryToCloseDial = false;
		}

		public override void Close()
		{
			if (!isDialOpen && !tryToOpenDial) {
				return;
			}
			tryToCloseDial = true;
			tryToOpenDial = false;
		}

		public override void Refresh()
		{
			base.Refresh();

			// The handle shows the same data as the list.
			if (bgo != null && bgo.Model != null) {
				bgo.Refresh();
			}
		}

		/// <summary>
		/// Marks the selected view, gives the handle the selected model and redraws the tags.
		/// </summary>
		public override void Select(T model)
		{
			U previous = CurrentView;

			base.Select(model);

			if (previous != null && previous.Model != model && previous.Selected) {
				previous.Selected = false;
			}
			U view = CurrentView;
			if (view != null && !view.Selected) {
				view.Selected = true;
			}
			if (model != null && bgo != null) {
				bgo.Model = model;
			}
			UpdateTags();
		}

		/// <summary>
		/// Selects the model for an animation: an open dial is closed first, and the wait lasts until
		/// the handle has come in with the model.
		/// </summary>
		public virtual IEnumerator SelectDelay(T model)
		{
			if (IsOpen) {
				Close();
				yield return new WaitForSeconds(delayDialHide + durationDialHide);
			}
			bool handleWasOpen = isHandleOpen;
			Select(model);
			if (!handleWasOpen) {
				yield return new WaitForSeconds(delayHandleShow + durationHandleShow);
			}
		}

		public virtual IEnumerator FocusDelay(T model)
		{
			U view = Get(model);
			if (view != null) {
				Focus(view);
			} else {
				Focus(model);
			}
			yield return null;
		}

		/// <summary>
		/// The selected model was upgraded: the selection moves to the upgrade.
		/// </summary>
		public virtual IEnumerator UpgradeSwitchDelay(T model)
		{
			Refresh();
			Select(model);
			Focus(model);
			yield return null;
		}

		/// <summary>
		/// Hides the handle at once for the burn effect; Tick brings it back afterwards.
		/// </summary>
		public virtual IEnumerator CloseHandleForBurn(float preDelay, float postDelay)
		{
			yield return new WaitForSeconds(preDelay);
			isHandleOpen = false;
			tryToOpenHandle = false;
			tryToCloseHandle = false;
			yield return StartCoroutine(CloseHandleAnimation());
			isHandleClosed = true;
			yield return new WaitForSeconds(postDelay);
		}

		#endregion

		#region State

		/// <summary>
		/// Requests the handle and empty handle that the selection calls for, then starts each
		/// requested move whose coroutine is free.
		/// </summary>
		protected virtual void Tick()
		{
			bool wantHandle = currentModel != null;
			bool wantEmpty = !wantHandle && useEmpty && bgo != null && bgo.EmptyHandle != null;

			if (wantHandle && isHandleClosed && !tryToOpenHandle) {
				tryToOpenHandle = true;
				tryToCloseHandle = false;
			} else if (!wantHandle && isHandleOpen && !tryToCloseHandle) {
				tryToCloseHandle = true;
				tryToOpenHandle = false;
			}

			if (wantEmpty && isEmptyClosed && !tryToOpenEmpty) {
				tryToOpenEmpty = true;
				tryToCloseEmpty = false;
			} else if (!wantEmpty && isEmptyOpen && !tryToCloseEmpty) {
				tryToCloseEmpty = true;
				tryToOpenEmpty = false;
			}

			if (dialCoroutine == null) {
				if (tryToOpenDial) {
					dialCoroutine = StartCoroutine(OpenDial());
				} else if (tryToCloseDial) {
					dialCoroutine = StartCoroutine(CloseDial());
				}
			}
			if (handleCoroutine == null) {
				if (tryToOpenHandle) {
					handleCoroutine = StartCoroutine(OpenHandle());
				} else if (tryToCloseHandle) {
					handleCoroutine = StartCoroutine(CloseHandle());
				}
			}
			if (emptyCoroutine == null) {
				if (tryToOpenEmpty) {
					emptyCoroutine = StartCoroutine(OpenEmpty());
				} else if (tryToCloseEmpty) {
					emptyCoroutine = StartCoroutine(CloseEmpty());
				}
			}
		}

		protected virtual void OnScrollValueChange(Vector2 data)
		{
		}

		protected override void OnHandleDown(PointerEventData data)
		{
			base.OnHandleDown(data);

			if (isDialOpen || tryToOpenDial) {
				Close();
			} else {
				Open();
			}
		}

		protected override void OnContainerStartDrag(PointerEventData data)
		{
			base.OnContainerStartDrag(data);
			isDialDraging = true;
		}

		protected override void OnContainerEndDrag(PointerEventData data)
		{
			base.OnContainerEndDrag(data);
			isDialDraging = false;
			UpdateState();
		}

		#endregion

		#region Sequences

		IEnumerator OpenDial()
		{
			tryToOpenDial = false;
			yield return StartCoroutine(OpenDialStart());
			yield return StartCoroutine(OpenDialAnimation());
			yield return StartCoroutine(OpenDialEnd());
			dialCoroutine = null;
		}

		IEnumerator CloseDial()
		{
			tryToCloseDial = false;
			yield return new WaitForSeconds(delayDialHide);
			yield return StartCoroutine(CloseDialStart());
			yield return StartCoroutine(CloseDialAnimation());
			yield return StartCoroutine(CloseDialEnd());
			dialCoroutine = null;
		}

		IEnumerator OpenHandle()
		{
			tryToOpenHandle = false;
			isHandleClosed = false;
			yield return new WaitForSeconds(delayHandleShow);
			yield return StartCoroutine(OpenHandleAnimation());
			isHandleOpen = true;
			handleCoroutine = null;
		}

		IEnumerator CloseHandle()
		{
			tryToCloseHandle = false;
			isHandleOpen = false;
			yield return new WaitForSeconds(delayHandleHide);
			yield return StartCoroutine(CloseHandleAnimation());
			isHandleClosed = true;
			handleCoroutine = null;
		}

		IEnumerator OpenEmpty()
		{
			tryToOpenEmpty = false;
			isEmptyClosed = false;
			yield return new WaitForSeconds(delayEmptyShow);
			yield return StartCoroutine(OpenEmptyAnimation());
			isEmptyOpen = true;
			emptyCoroutine = null;
		}

		IEnumerator CloseEmpty()
		{
			tryToCloseEmpty = false;
			isEmptyOpen = false;
			yield return new WaitForSeconds(delayEmptyHide);
			yield return StartCoroutine(CloseEmptyAnimation());
			isEmptyClosed = true;
			emptyCoroutine = null;
		}

		#endregion

		#region Steps

		// The subclasses run their own tweens and then yield to these.

		protected virtual IEnumerator OpenDialStart()
		{
			isDialClosed = false;
			isDialOpen = true;
			UpdateTags();
			yield break;
		}

		protected virtual IEnumerator OpenDialAnimation()
		{
			yield break;
		}

		protected virtual IEnumerator OpenDialEnd()
		{
			if (currentModel != null) {
				Focus(currentModel);
			}
			yield break;
		}

		protected virtual IEnumerator CloseDialStart()
		{
			isDialOpen = false;
			yield break;
		}

		protected virtual IEnumerator CloseDialAnimation()
		{
			yield break;
		}

		protected virtual IEnumerator CloseDialEnd()
		{
			isDialClosed = true;
			UpdateTags();
			yield break;
		}

		protected virtual IEnumerator OpenHandleAnimation()
		{
			yield break;
		}

		protected virtual IEnumerator CloseHandleAnimation()
		{
			yield break;
		}

		protected virtual IEnumerator OpenEmptyAnimation()
		{
			yield break;
		}

		protected virtual IEnumerator CloseEmptyAnimation()
		{
			yield break;
		}

		#endregion
	}
}
