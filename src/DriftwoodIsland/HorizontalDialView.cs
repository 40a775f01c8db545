/*
 * Runs a side dial of location views that scrolls vertically, snaps to the nearest item once
 * scrolling slows, and selects the item it settles on. It also runs a handle that shows a people
 * count, and a labor-specific dial. HorizontalDialView overrides the open, close, handle and
 * empty-handle coroutines of BasicDialView with DOTween moves, and raises canvas sorting orders
 * while the dial is open. Scroll changes and refreshes both feed UpdateState, which moves through
 * drag, snap-request and snapped flags. AproximateIndex and AproximatePosition map content offsets
 * to item indexes and back, which assumes viewList follows layout order. LaborDialView fills the
 * dial with pooled views per labor type, sorts them, hides locked labors, and blocks opening while
 * other views are open or the tutorial disallows it.
 */
using static DriftwoodIsland.Game;
using PathologicalGames;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland
{

	#region HorizontalDialView

	/// <summary>
	/// Adds drag-driven snapping, viewport sizing and sliding animations on top of BasicDialView; T
	/// is the location model and U the view that displays it.
	/// </summary>
	public class HorizontalDialView<T,U> : 
		BasicDialView<T,U>,
		IBeginDragHandler,
		IEndDragHandler where T:Location where U:BasicLocationView<T>{

		#region Inspector Properties

		/// <summary>
		/// Panel that slides along X when the dial opens or closes; it is moved with world-space
		/// DOMoveX, not an anchored move.
		/// </summary>
		[SerializeField] protected RectTransform backgroundTransform;
		/// <summary>
		/// Its blocksRaycasts is on only while the dial is open, so the faded background catches
		/// clicks only then.
		/// </summary>
		[SerializeField] protected CanvasGroup backgroundCanvasGroup;
		[SerializeField] protected Canvas backgroundCanvas;
		/// <summary>
		/// The dial's OnHandleDown is subscribed to its onDown while the dial is open and removed
		/// on close, so a press there closes or toggles the dial the same way the handle does.
		/// </summary>
		[SerializeField] protected DarkInteractive darkInteractive;
		/// <summary>
		/// Its spacing is used by the position math to step from one item's center to the next.
		/// </summary>
		[SerializeField] protected VerticalLayoutGroup scrollLayout;

		#endregion

		#region Custom Properties

		/// <summary>
		/// Set when a snap is wanted but not yet started; UpdateState starts WaitForSnap and clears
		/// it in the same call.
		/// </summary>
		protected bool tryToSnap;
		protected bool isSnapping;
		/// <summary>
		/// Set on drag start; while set, every UpdateState selects the item nearest the current
		/// scroll offset.
		/// </summary>
		protected bool tryToAutoSelect;

		/// <summary>
		/// Once true, UpdateState stops requesting snaps until the next drag clears it.
		/// </summary>
		protected bool isDialSnaped;

		/// <summary>
		/// Kept so a new Focus can stop a focus coroutine that is still running.
		/// </summary>
		Coroutine focusCoroutine;

		[SerializeField] protected Canvas canvas;
		[SerializeField] protected CanvasScaler canvasScaler;
		[SerializeField] protected Canvas handleCanvas;

		/// <summary>
		/// Init overwrites this with 0.1; the snap tweens themselves use a fixed 0.25 seconds.
		/// </summary>
		protected float durationSnap = 0.5f;

		#endregion

		#region Event Handlers
		/// <summary>
		/// Forwards drag start to the container handler, which here also arms auto-select.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData){
			
			OnContainerStartDrag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData){

			OnContainerEndDrag(eventData);
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Resets every open, close, handle and snap flag to the closed, idle state and sets the
		/// tween timings; call it before the dial is used.
		/// </summary>
		public override void Init(){

			base.Init();

			isDialOpen = false;
			isDialClosed = true;

			isDialSnaped = false;

			isDialDraging = false;

			tryToCloseDial = false;
			tryToOpenDial = false;

			tryToCloseHandle = false;
			tryToOpenHandle = false;

			isHandleOpen = false;
			isHandleClosed = true;
			durationDialShow = 0.4f;
			durationDialHide = 0.3f;
			durationHandleShow = 0.4f;
			durationHandleHide = 0.3f;

			delayHandleShow = 0.1f;
			delayHandleHide = 0.3f;

			// Delays the empty handle's appearance until the handle has finished hiding: 0.3 + 0.3
			// = 0.6 seconds.
			delayEmptyShow = delayHandleHide+durationHandleHide;
			delayEmptyHide = 0;

			delayDialHide = 0;

			tryToSnap = false;
			isSnapping = false;
			tryToAutoSelect = false;

			durationSnap = 0.1f;
		}

		#endregion

		#region MonoBehaviour

		protected override void Awake(){

			base.Awake();

			// The background starts without blocking raycasts, so the closed dial doesn't swallow
			// clicks on the game behind it.
			backgroundCanvasGroup.blocksRaycasts = false;
		}

		#endregion

		#region Process

		protected override void ProcessViews(){

			base.ProcessViews();

			// Orders viewList by sibling index, ascending, so list order matches the layout's
			// top-to-bottom order that AproximateIndex and AproximatePosition walk.
			viewList.Sort((x,y)=>{
				if(x.transform.GetSiblingIndex() == y.transform.GetSiblingIndex()){
					return 0;
				}else if(x.transform.GetSiblingIndex() > y.transform.GetSiblingIndex()){
					return 1;
				}else{
					return -1;
				}
			});
		}

		#endregion

		#region Refresh

		public override void Refresh(){
			base.Refresh();

			UpdateState();
		}

		/// <summary>
		/// Moves "new" markers between two places: one tag on the handle while the dial is closed,
		/// and one tag per new item while it is open.
		/// </summary>
		public override void UpdateTags(){

			base.UpdateTags();

			bool isContainNew = false;

			for (int index = 0 ; index < viewList.Count ; index++) 
			{
				if(viewList[index].Model.IsNew)
				{
					isContainNew = true;
					break;
				}
			}

			// The handle tag appears only if at least one item is new and the dial is closed;
			// otherwise it is removed.
			if(isContainNew & !isDialOpen){
				
               var tag = handleTagManager.AddTag(TagType.Normal,null,bgo.transform);
				tag.Orientation = GroupOrientation.Bottom;
				tag.SetPadding(12,22);
			}else{
				handleTagManager.RemoveTag(null);
			}
			//
			//  labor iteam, Tags
			//
			for (int index = 0; index < viewList.Count; index++) 
			{
				var editorT = viewList[index].GetComponent<RectTransform>();

				// Per-item tags exist only while the dial is open; items that are no longer new,
				// or all items when the dial is closed, lose their tag.
				if(viewList[index].Model.IsNew && isDialOpen){

					var tag = groupTagManager.AddTag(TagType.Normal,viewList[index],editorT);

					tag.Sticky = true;
					tag.Orientation = Type;
					tag.SetOffset(new Vector2(0,0));
					tag.SetPadding(12,17);
				}else
				{
					groupTagManager.RemoveTag(viewList[index]);
				}
			}
		}
		#endregion

		#region State & Events
		/// <summary>
		/// Snap state machine, called on every refresh and scroll change. Dragging clears all snap
		/// flags and kills container tweens. Once idle with vertical speed under 75, it requests
		/// one snap. WaitForSnap then sets isDialSnaped, which blocks further snaps until the next
		/// drag.
		/// </summary>
		protected override void UpdateState(){

			base.UpdateState();

			if(isDialDraging)
			{
				isDialSnaped = false;
				isSnapping = false;
				tryToSnap = false;
                containerTransform.DOKill();
			}else if(!isDialDraging && !isDialSnaped && !isSnapping && !tryToSnap){
				
				if(scrollRect!=null){
					// The threshold is in content units per second, so a snap waits until a fling
					// has mostly slowed down.
					if(Math.Abs(scrollRect.velocity.y) < 75){ 
						tryToSnap = true;
						isSnapping = false;
					}
				}
			}

			// After a snap, any remaining inertia is zeroed and auto-select is turned off, so
			// selection stays on the item the snap chose.
			if(isDialSnaped){
				
				tryToSnap = false;
				tryToAutoSelect = false;
				isSnapping = false;
				scrollRect.velocity = Vector2.zero;
			}else if(tryToSnap && !isSnapping){

				// isSnapping is set here, but WaitForSnap runs up to its first yield inside
				// StartCoroutine and resets it at once, setting isDialSnaped instead.
				isSnapping = true;
				tryToSnap = false;

				StartCoroutine(WaitForSnap());
			}

			if(isSnapping){
				scrollRect.velocity = Vector2.zero;
			}

			// This runs after the snapped branch, so on the call that starts a snap it still
			// selects the nearest item at the pre-tween offset; the next call clears it.
			if(tryToAutoSelect){
				AutoSelect(AproximateIndex());
			}

		}


		protected override void OnScrollValueChange (Vector2 data)
		{
			UpdateState();
		}

		#endregion

		#region Open & Close

		public override void Focus(T model){
			base.Focus(model);
		}

		/// <summary>
		/// Restarting the coroutine keeps only the latest focus request active.
		/// </summary>
		public override void Focus(U view){
			base.Focus(view);
			if(focusCoroutine!=null){
				StopCoroutine(focusCoroutine);
			}

			focusCoroutine = StartCoroutine(WaitForFocus(view));
		}

		/// <summary>
		/// Returns the index of the item whose center is closest to the content's anchored y. It
		/// starts at minus half the content height and steps half an item, then spacing plus half
		/// an item. Example: content 300 tall, three items 90 tall, spacing 15 gives centers -105,
		/// 0 and 105; at offset 10, index 1 wins.
		/// </summary>
		int AproximateIndex(){
			var result = 0;
			RectTransform editorT = null;
			var currPosition = scrollRect.content.anchoredPosition.y;
			var totalPosition = -scrollRect.content.rect.height/2;
			var spaceDistance = scrollLayout.spacing;

			var editorMin = float.MaxValue;
			for (int index = 0; index < viewList.Count; index++) 
			{
				editorT = viewList[index].transform as RectTransform;
				totalPosition += editorT.rect.height/2;
				var distance = Mathf.Abs(totalPosition-currPosition);
				if(distance  < editorMin)
				{
					result = index;
					editorMin = distance;
				}

				totalPosition += scrollLayout.spacing + editorT.rect.height/2;
			}
			return result;
		}

		/// <summary>
		/// Same walk as AproximateIndex, but returns the center offset of the given item. With the
		/// example there, index 2 gives 105. An empty list, or a negative index such as a failed
		/// IndexOf, returns 0.
		/// </summary>
		float AproximatePosition(int index){

			if(viewList.Count == 0)return 0;
			var totalPosition = -scrollRect.content.rect.height/2;
			var spaceDistance = scrollLayout.spacing;
			RectTransform editorT = null;
			for (int forIndex = 0; forIndex <= index; forIndex++) 
			{
				editorT = viewList[forIndex].transform as RectTransform;
				totalPosition += editorT.rect.height/2;

				if(forIndex == index)
				{
					return totalPosition;
				}

				totalPosition += scrollLayout.spacing + editorT.rect.height/2;
			}
			return 0;
		}

		/// <summary>
		/// Makes the viewport exactly as tall as the current item's view, so one item is visible at
		/// a time.
		/// </summary>
		void  ResizeViewport(){
			if(CurrentView==null){
				return;
			}
			if(scrollRect == null){
				return;
			}

            scrollRect.viewport.sizeDelta = new Vector2(scrollRect.viewport.sizeDelta.x, (CurrentView.transform as RectTransform).rect.height);

		}

		/// <summary>
		/// Zeroes velocity, kills earlier content tweens, then eases the content to the view's
		/// center offset over 0.25 seconds.
		/// </summary>
		protected IEnumerator WaitForFocus(U view){

			var index = viewList.IndexOf(view);
			if(scrollRect == null){
				yield break;
			}
			scrollRect.velocity = Vector2.zero;
			scrollRect.content.DOKill();
            scrollRect.content.DOAnchorPos(new Vector2(scrollRect.content.anchoredPosition.x,AproximatePosition(index)), 0.25f)
				.SetEase(Ease.InOutSine);
			yield return null;
		}


		protected IEnumerator WaitForSnap(){
			
			// Marks the dial as snapped before the tween starts, so scroll-change calls made by
			// the tween don't request another snap.
			tryToSnap = false;
			isSnapping = false;
			isDialSnaped = true;
			
			//The snap supposed to be short, to prevent that left player waiting, when pretty close to the aprox value
			if(scrollRect == null){
				yield break;
			}
			scrollRect.velocity = Vector2.zero;
			scrollRect.content.DOKill();
            // Targets the center of the item nearest the current offset.
            scrollRect.content.DOAnchorPos(new Vector2(scrollRect.content.anchoredPosition.x,AproximatePosition(AproximateIndex())), 0.25f)
				.SetEase(Ease.InOutSine);
			yield return null;
		}

		protected override void OnContainerStartDrag (PointerEventData data)
		{
			// Set before the base call so auto-select is armed for the whole drag.
			tryToAutoSelect = true;
			base.OnContainerStartDrag (data);
		}

		//It gets called after the dial starts to open, but before the animation, so we can change our scrollRect
		protected override IEnumerator OpenDialStart(){ 

			// Plays the open sound, then sizes the viewport to the current item before the content
			// is positioned.
			AudioController.Play("dial_open_horizontal");
			ResizeViewport();

			//Wait for the next frame, otherwise the viewport theorically resized doesnt match the real viewport value
			//So everything after this would be offset
			yield return null;

			// Jumps the content, without a tween, to the current item's center so the dial opens
			// already showing the selection.
			if(dialView.CurrentView!=null && scrollRect!=null){
				var index = dialView.viewList.IndexOf(dialView.CurrentView);
				scrollRect.velocity = Vector2.zero;
				scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x,AproximatePosition(index));
			}

			// While open, the background, dial and handle canvases draw in that order above lower
			// sorting orders; CloseDialEnd drops them back.
			backgroundCanvas.sortingOrder = 104;
			canvas.sortingOrder = 105;
			handleCanvas.sortingOrder = 106;

			yield return StartCoroutine(base.OpenDialStart());
		}

		//It calls after an OpenStart, the animation of the dial
		protected override IEnumerator OpenDialAnimation(){
			
			backgroundTransform.DOKill();
            backgroundTransform.DOMoveX(dialEndDistance, durationDialShow).SetEase(Ease.OutQuart);

            handleTransform.DOKill();
            // The handle moves in half the dial's time, with snapping set to true so positions
            // land on whole pixels.
            handleTransform.DOAnchorPosX(-handleEndDistance, durationDialShow / 2, true).SetEase(Ease.OutQuart);

            // Paired with the removal in CloseDialAnimation; an open without a matching close
            // would add the handler a second time.
            darkInteractive.onDown += OnHandleDown;

            backgroundCanvasGroup.blocksRaycasts = true;
            // The background fades to half opacity as the dial slides in, then this coroutine
            // waits the full show duration before the base animation runs.
            backgroundCanvasGroup.DOFade(0.5f, durationDialShow).SetEase(Ease.OutQuart);

            yield return new WaitForSeconds(durationDialShow);
					
			yield return StartCoroutine(base.OpenDialAnimation());
		}

		//General stuff for handle animation 
		protected override IEnumerator CloseDialAnimation(){

			backgroundTransform.DOKill();
            // Reverses the open animation: the panel returns to dialStartDistance and the handle
            // to its start position.
            backgroundTransform.DOMoveX(dialStartDistance, durationDialHide).SetEase(Ease.OutQuart);

            handleTransform.DOKill();
            handleTransform.DOAnchorPosX(-handleStartDistance, durationHandleHide).SetEase(Ease.OutQuart);

            darkInteractive.onDown -= OnHandleDown;

            backgroundCanvasGroup.blocksRaycasts = false;
            backgroundCanvasGroup.DOFade(0, durationDialHide).SetEase(Ease.OutQuart);

            yield return new WaitForSeconds(durationDialHide);
			yield return StartCoroutine(base.CloseDialAnimation());
		}

		protected override IEnumerator CloseDialStart(){
			
			// Returns the base enumerator directly, so the sound plays when this method is called
			// rather than when the coroutine first steps.
			AudioController.Play("dial_close_horizontal");
			return base.CloseDialStart();
		}

		//It gets called after the animation is performed
		protected override IEnumerator CloseDialEnd(){
			
			// Restores low sorting orders, with the handle still above the dial and background.
			canvas.sortingOrder = 1;
			handleCanvas.sortingOrder = 2;
			backgroundCanvas.sortingOrder = 1;

			yield return StartCoroutine(base.CloseDialEnd());
		}

		//General stuff for handle animation 
		protected override IEnumerator CloseEmptyAnimation(){

			// The empty handle may be absent, so each access is null-checked.
			if (HandleView.EmptyHandle != null)
            {
                HandleView.EmptyHandle.rectTransform.DOKill();
                HandleView.EmptyHandle.rectTransform.DOAnchorPosX(-handleHiddenDistance, durationHandleHide, true).SetEase(Ease.OutQuart);
            }
            
            // Waits durationHandleShow, not the hide duration, before deactivating the empty
            // handle.
            yield return new WaitForSeconds(durationHandleShow);

            if (HandleView.EmptyHandle != null && HandleView.EmptyHandle.gameObject.activeSelf)
            {
                HandleView.EmptyHandle.gameObject.SetActive(false);
            }

            yield return StartCoroutine(base.CloseEmptyAnimation());
		}
		protected override IEnumerator OpenHandleAnimation()
        {
            handleTransform.DOKill();
            // OutBack overshoots slightly before settling at the start position.
            handleTransform.DOAnchorPosX(-handleStartDistance, durationHandleShow, true)
				.SetEase(Ease.OutBack);
            yield return StartCoroutine(base.OpenHandleAnimation());
        }

        //General stuff for handle animation 
        protected override IEnumerator CloseHandleAnimation()
        {
            //if the handle is already opened the hide animation should override the open animation
            handleTransform.DOKill();
			// DOKill first, so this hide overrides an open tween that is still running.
			var tween = handleTransform.DOAnchorPosX(-handleHiddenDistance, durationHandleHide, true)
				.SetEase(Ease.OutQuart);
			yield return tween.WaitForCompletion();
            // An extra hide-duration pause follows the completed tween before the base runs.
            yield return new WaitForSeconds(durationHandleHide);
			yield return StartCoroutine(base.CloseHandleAnimation());
        }

        protected override IEnumerator OpenEmptyAnimation()
        {
            if (HandleView.EmptyHandle != null)
            {
                if (!HandleView.EmptyHandle.gameObject.activeSelf)
                {
                    // Reactivated first, because CloseEmptyAnimation deactivates it after hiding.
                    HandleView.EmptyHandle.gameObject.SetActive(true);
                }

                //if the handle is already opened the hide animation should override the open animation
                HandleView.EmptyHandle.rectTransform.DOKill();

                HandleView.EmptyHandle.rectTransform.DOAnchorPosX(-handleStartDistance, durationHandleShow, true).SetEase(Ease.OutBack);
            }

            yield return StartCoroutine(base.OpenEmptyAnimation());
        }

		#endregion

		#region Selection

		//Use this to select models when they dont fucking go on their curr index
		protected virtual void AutoSelect(int index){
			if(viewList.Count == 0)
			{
				Select ();
			}else
			{
				if(viewList[index]!=null && CurrentModel!=viewList[index].Model)
				{
					Select(viewList[index].Model);
				}else{
					AutoSelect();
				}
			}
		}

		/// <summary>
		/// Restores the saved selection. A saved model is discarded and cleared from storage if
		/// there are no items or CreationChecker rejects it. Then it selects the first item,
		/// refocuses the current model, or selects the restored one.
		/// </summary>
		protected override void AutoSelect(){

			var model = LoadCurrent();
			U view = null;

			if(model!=null)
			{
				if(viewList.Count == 0 || !CreationChecker(model))
				{
					model = null;
					currentModel = null;
					SaveCurrent(model);
				}
			}

			if(model == null && viewList.
				Count > 0)
			{
				view = viewList[0];
				Select(view.Model);
				Focus(view.Model);
			}
			else
			if(model!=null 
				&& model == currentModel)
			{
				Focus(model);

        		ResizeViewport();
			}

			else
			if(model!=null
				&& model != currentModel
				&& viewList.Count >0)
			{
				Select(model);
				Focus(model);
			}
			
		}
		/// <summary>
		/// Resizes the viewport after every model selection so it fits the newly chosen item's
		/// height.
		/// </summary>
		public override void Select(T model){
			base.Select(model);
           	ResizeViewport();
		}

		public override void Select(U view){
			
			base.Select(view);
				// Choosing a view also closes the dial.
				Close();
		}



   		#endregion

	}

	#endregion


	#region HorizontalHandleView

	/// <summary>
	/// Handle for a location that shows how many people are assigned to it, with a brief scale
	/// punch whenever that number changes.
	/// </summary>
	public class HorizontalHandleView<T>:BasicHandleView<T> where T:Location{
		[SerializeField]protected Image icon;
		[SerializeField]protected Image iconShadow;

		/// <summary>
		/// Animations aimed at the handle move only the icon.
		/// </summary>
		public override RectTransform AnimationTarget{get{return icon.rectTransform;}}

		public override void Init ()
		{
			base.Init ();

			peopleView.Init();

			// Clears the cached count so the next Refresh treats any nonzero count as a change.
			numOfPeople = 0;

		}

		public override void Refresh ()
		{
			base.Refresh ();

			// The badge is hidden when there is no model, when work is done, or when the location
			// isn't occupied.
			if(model == null || model.IsDoneWorking())
			{
		
				peopleView.gameObject.SetActive(false);
			}else{
				
				if(model.IsOccupied() && !model.IsDoneWorking()){

					peopleView.gameObject.SetActive(true);

					// numOfPeople caches the last shown count, so text and punch update only when
					// the count changes.
					if(model.Assignment.People!=null && model.Assignment.People.Count != numOfPeople){

						numOfPeople = model.Assignment.People.Count;

						if(numOfPeople > 0){
							peopleView.SetText(numOfPeople,PeopleStatType.Person);

							// Any running tween is killed and scale reset to one first, so punches
							// from quick changes can't stack into a lasting scale offset.
							if(DOTween.IsTweening(peopleView.transform)){
								DOTween.Kill(peopleView.transform);
							}
							peopleView.transform.localScale = Vector3.one;
							// A negative punch briefly shrinks the badge by up to 40 percent, over
							// 0.25 seconds after a 0.2-second delay.
							peopleView.transform.DOPunchScale(new Vector3(-0.4f, -0.4f, -0.4f), 0.25f, 10, 1).SetDelay(0.2f).SetEase(Ease.OutBack);
						}else{
							peopleView.gameObject.SetActive(false);
						}

					}
				}else{
					peopleView.gameObject.SetActive(false);
				}

			}
		}

	}

	#endregion

	#region LaborDialView

	/// <summary>
	/// Dial of labor locations (Forest, BirdCage, Mechanism); each type spawns its own pooled view
	/// prefab.
	/// </summary>
	public class LaborDialView:HorizontalDialView<Labor,LaborView>{

		#region Custom Properties

		[SerializeField]protected LaborHandleView handleView;
		/// <summary>
		/// Sort priority by labor type; Awake replaces any serialized value with BirdCage, Forest,
		/// Mechanism.
		/// </summary>
		public List<LaborType> Order;

		protected BasicTagManager<LaborView> tagManager = new BasicTagManager<LaborView>();
		protected BasicTagManager<LaborView> handleTagManager = new BasicTagManager<LaborView>();
		#endregion

		#region  Accessors

		/// <summary>
		/// True when the projected second is 0, or when integer seconds/2 is odd. So seconds 2 and
		/// 3 give true, 4 and 5 false, 6 and 7 true, and 1 false.
		/// </summary>
		public bool ShowTime{get{

		int sec = Hourglass.ProjectedNow.Second;
		return (sec==0)?true:(sec/2%2!=0);}}

		#endregion


		#region Public Methods

		public override void Init ()
		{
			base.Init ();
			// Distances for the handle and dial tweens; handle values are negated when applied, so
			// -2 becomes an anchored X of 2.
			handleStartDistance = -2;
			handleEndDistance = -8;
			handleHiddenDistance = -100;
			dialStartDistance = 0;
			dialEndDistance = -130;
			dialHiddenDistance = -130;
		}

		#endregion

		#region Event Handlers

		void OnBackButtonClick(){
			if(IsOpen){
				Close();
			}
		}

		#endregion

		#region Logic

		/// <summary>
		/// Locked labors are neither shown nor created.
		/// </summary>
		protected override bool VisibiltyChecker(Labor model)
		{
			return !model.IsLocked();
		}

		protected override bool CreationChecker (Labor model)
		{
			var result = base.CreationChecker(model);
			result = !model.IsLocked() && result;
			return result;
		}

		#endregion

		#region Process

		/// <summary>
		/// After the base pass, marks each model permanent or not, based only on whether it is
		/// locked.
		/// </summary>
		protected override void ProcessModels(){

			base.ProcessModels();

			for(int i = 0;i<models.Count;i++){
				if(models[i].IsLocked())
				{
					models[i].RemovePermanent();
				}else{
					models[i].AddPermanent();
				}
			}
		}

		/// <summary>
		/// Orders views by type rank times 1000 plus the produced item's rank in the resources
		/// order. For example, Forest (rank 1) producing the item at rank 3 gets key 1003. Each
		/// view's sibling index is then set to its list position plus 4, placing items after the
		/// container's first four children.
		/// </summary>
		protected override void ProcessViews(){
			if(viewList == null || viewList.Count == 0){
				return;
			}

			var padding = 4;
			viewList = viewList.OrderBy((i)=>{
				return Order.IndexOf(i.Model.Type) * (1000) + ((i.Model.HasProduction()) ? Game.ResourcesView.Order.IndexOf(i.Model.ItemModifier.Item.Id) : 0);
			}).ToList();

			for(var index = 0; index < viewList.Count; index++){

				var _view = viewList[index];

				if(_view.Model.HasProduction()){

					// Unlocks the produced item of any view that has production, once it is in the
					// dial.
					if(_view.Model.ItemModifier.Item.IsLocked()){
						_view.Model.ItemModifier.Item.Unlock();
					}
				}

				viewList[index].transform.SetSiblingIndex(index + padding);
			}
		}

		#endregion

		#region Add&Remove

		/// <summary>
		/// Spawns and registers a view only for models not yet in the dictionary; a labor type with
		/// no matching case leaves view null and nothing is registered.
		/// </summary>
		public override void Add (Labor model)
		{
			if(!modelToViewDictionary.ContainsKey(model))
			{
				LaborView view = null;
				switch(model.Type)
				{
				case LaborType.Forest:

					view = PoolManager.Pools["views"].Spawn("LaborView",containerTransform).GetComponent<LaborView>();
					break;
				case LaborType.BirdCage:

					view = PoolManager.Pools["views"].Spawn("BirdCageView",containerTransform).GetComponent<BirdCageView>();
					break;
				case LaborType.Mechanism:

					view = PoolManager.Pools["views"].Spawn("MechAssemblyView",containerTransform).GetComponent<MechAssemblyView>();
					break;
				}

				if(view == null)
				{
					return;
				}

				view.gameObject.SetActive(true);

				view.Init();

				view.Model = model;

				modelToViewDictionary.Add(model,view);
			}
		}

		/// <summary>
		/// Clears the view, returns it to the pool, and drops its mapping; models without a view
		/// are ignored.
		/// </summary>
		public override void Remove (Labor model)
		{

			LaborView view = null;
			if(modelToViewDictionary.TryGetValue(model,out view))
			{
				view.Clear();
                PoolManager.Pools["views"].Despawn(view.transform);
					modelToViewDictionary.Remove(model);
			}
		}

		#endregion

		#region MonoBehaviour

		protected override void Awake ()
		{
			// These fields are set before base.Awake so the base setup can use the handle, dial
			// and scroll rect.
			bgo = handleView;

			dialView = this;

			scrollRect = scrollTransform.GetComponent<ScrollRect> ();

			if (scrollRect != null) {
				// The content stays inactive while closed; OpenDialStart activates it and
				// CloseDialEnd deactivates it again.
				scrollRect.content.gameObject.SetActive (false);
			}
			Order = new List<LaborType> ()
            {
                LaborType.BirdCage,
                LaborType.Forest,
                LaborType.Mechanism
            };

			base.Awake ();
		}

		#endregion

		#region Events
		protected override void OnHandleDown (PointerEventData data)
		{

			// Pressing the handle does nothing while the forage, explore or build views are open,
			// or while the tutorial doesn't allow the labor dial.
			if(Game.ForageView.IsOpen || Game.ExploreView.IsOpen || Game.BuildView.IsOpen) return;

			if(!Game.Instance.TutorialCanOpen("labor")){ return; }

			base.OnHandleDown (data);
		}

		/// <summary>
		/// If the restored selection has no assignment, it switches to the first item instead.
		/// </summary>
		protected override void AutoSelect(){
			base.AutoSelect();

			if(CurrentView!=null && CurrentView.Model.Assignment == null){
				if(viewList.Count >0)
				{
					Select(viewList[0].Model);
					Focus(viewList[0]);
				}
			}
		}

		/// <summary>
		/// Refreshes the handle on every tick so its people count follows assignment changes.
		/// </summary>
		protected override void Tick(){
			base.Tick();
			if (handleView.Model != null)
			{
				handleView.Refresh();
			}
		}
		#endregion

		#region Open & Close

		//Also for select views
		public override void Select (LaborView view)
		{
			base.Select (view);
		}

		//And for select models
		public override void Select (Labor model)
		{
			base.Select (model);
		}

		//Just like select but with dial close animation
		public override IEnumerator SelectDelay(Labor model)
		{
			return base.SelectDelay(model);
		}

		public override void Refresh ()
		{
			base.Refresh ();
		}

		/// <summary>
		/// Activates and refreshes the content before the base open positions it, so item sizes are
		/// current when the viewport is measured.
		/// </summary>
		protected override IEnumerator OpenDialStart ()
		{
			if (scrollRect != null) {
				scrollRect.content.gameObject.SetActive (true);
			}
			Refresh ();
			return base.OpenDialStart ();
		}

		/// <summary>
		/// Deactivates the content once the close has finished.
		/// </summary>
		protected override IEnumerator CloseDialEnd ()
		{
			if (scrollRect != null) {
				scrollRect.content.gameObject.SetActive (false);
			}
			return base.CloseDialEnd ();
		}

		#endregion
	}

	#endregion
}
