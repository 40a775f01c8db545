/*
 * Builds the on-screen stack of person cards and the resource bar. PeopleView keeps two groups:
 * modelGroup is reloaded from the collection under "person" and filtered to people who are not
 * sealed, locked, busy or dead, and its changes feed viewGroup, which holds the stack's order and
 * current index. OnStateChange then keeps at most two pooled cards (top for the current person,
 * bottom for the next), wires pointer handlers to the top one and sets draw order, while
 * coroutines fly added or removed people in and out and record each flight in animations. Refresh
 * only raises a flag, and LateUpdate does the rebuild, reloads the model group and rehabilitates
 * or unassigns people. ResourceListView shows a fixed, ordered set of resources with a shop button
 * kept in the same container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using PathologicalGames;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland {
	/// <summary>
	/// Apart from cards that are mid-flight, only topView and bottomView exist as views; every
	/// other person lives only as an entry in viewGroup.
	/// </summary>
	public class PeopleView : SelectableGroupView<Person, PersonView> {
		public PeopleIndicator groupControls;
		[SerializeField]
		public Canvas canvas;

		/// <summary>
		/// Forwarded from the top card's pointer callbacks so other views can react to drags
		/// without holding a card reference.
		/// </summary>
		public PersonInteractionEvent onDrag = new PersonInteractionEvent();
		public PersonInteractionEvent onUp = new PersonInteractionEvent();
		public PersonInteractionEvent onDown = new PersonInteractionEvent();
		public PersonInteractionEvent onPersonChange = new PersonInteractionEvent();
		public UnityEvent OnPeopleCleared = new UnityEvent();
		/// <summary>
		/// In-flight add and remove animations, one per person. Each entry's order is the
		/// dictionary size when it was added, and OnStateChange uses it to stack flying cards above
		/// the static ones in start order.
		/// </summary>
		public Dictionary<Person, PersonAnimation> animations = new Dictionary<Person, PersonAnimation>();

		private float prevUpdate = 0.0f;

		private Dictionary<Person, PersonView> modelToView = new Dictionary<Person, PersonView>();
		private Group<Person> modelGroup = new Group<Person>();
		private NavigatableGroup<Person> viewGroup = new NavigatableGroup<Person>();
		private bool isDragging = false;
		private PersonView topView = null;
		private PersonView bottomView = null;
		private bool showBottomCard = false;
		/// <summary>
		/// prevPeopleCount and nextPeopleCount hold the last two totals seen by ShouldSend; both
		/// start at -1 so the first call has no real previous count.
		/// </summary>
		private int prevPeopleCount = -1;
		private int nextPeopleCount = -1;
		private bool shouldSend = false;
		private bool init = false;
		private bool shouldRefresh = false;
		public override PersonView CurrentView {
			get {
				return topView;
			}
		}
		public override Person CurrentModel {
			get {
				return viewGroup.CurrentModel;
			}
		}
		public NavigatableGroup<Person> Group {
			get {
				return viewGroup;
			}
		}
		public bool ShowBottomCard {
			set {
				showBottomCard = value;
				if (bottomView != null && showBottomCard != bottomView.gameObject.activeSelf) {
					bottomView.gameObject.SetActive(showBottomCard);
				}
			}
			get {
				return showBottomCard;
			}
		}
		public int Current {
			get {
				return viewGroup.CurrentIndex;
			}
		}
		public int Total {
			get {
				return viewGroup.Count;
			}
		}
		/// <summary>
		/// Each call shifts the counts and latches true once the total drops to zero from anything
		/// non-zero. Totals 3 then 0 give prev 3 and next 0, so it returns true and keeps doing so
		/// until ResetSend. A first call with a total of 0 also latches, since prev is -1.
		/// </summary>
		public bool ShouldSend() {
			prevPeopleCount = nextPeopleCount;
			nextPeopleCount = Total;

			if (!shouldSend) {
				shouldSend = nextPeopleCount == 0 && prevPeopleCount != 0;
			}

			return shouldSend;
		}
		public void ResetSend() {
			shouldSend = false;
		}
		protected override void Awake () {
			base.Awake();
			groupControls.OnNavigateLeft.AddListener(CycleLeft);
			groupControls.OnNavigateRight.AddListener(CycleRight);
		}
		private void OnPeopleChange(List<Person> people) {
			Refresh();
		}
		/// <summary>
		/// init makes the first model change fill viewGroup at once instead of animating every
		/// person in. Listeners are attached before modelGroup.Load so that first change is not
		/// missed.
		/// </summary>
		public override void Load() {
			init = true;
			Work.OnPeopleAdd.AddListener(OnPeopleChange);
			Work.OnPeopleRemove.AddListener(OnPeopleChange);

			modelGroup.OnChange.AddListener(OnModelChange);
			modelGroup.Reload = () => {
				return Collection.GetGroup<Person>("person");
			};
			modelGroup.Filter = Filter;

			viewGroup.OnChange.AddListener(OnViewChange);
			viewGroup.OnSelected.AddListener(OnViewSelected);

			modelGroup.Load();
		}
		/// <summary>
		/// Given as modelGroup's filter; a person who becomes busy (assigned) or dead leaves the
		/// stack through a Removed change.
		/// </summary>
		private bool Filter(Person person) {
			return !person.IsSealed() && !person.IsLocked() && !person.IsBusy() && !person.IsDead();
		}
		private void OnModelChange(GroupChange<Person> change) {
			if (init) {
				// AfterUpdate is swapped for a no-op while the bulk add and remove run, then
				// restored, so the work it does is left to the single Update call below.
				Action AfterUpdate = viewGroup.AfterUpdate;
				viewGroup.AfterUpdate = () => {
				};
				viewGroup.Add(change.Added);
				viewGroup.Remove(change.Removed);
				viewGroup.AfterUpdate = AfterUpdate;

				// Restores the selection saved in the collection before the one Update, so the
				// first build shows the last selected person.
				viewGroup.Select(Collection.GetSelected<Person>("person"));

				viewGroup.Update();

				OnStateChange();

				init = false;

				return;
			}

			// Cancels flights that now contradict the filter: an Add for someone who no longer
			// passes it, or a Remove for someone who passes again. The tweens are killed, the
			// coroutine stopped and the view returned to the pool. Keys are copied because the
			// loop removes entries.
			PersonAnimation animData;
			List<Person> keys = animations.Keys.ToList();
			foreach (Person person in keys) {
				if (animations.TryGetValue(person, out animData)) {
					bool filtered = Filter(person);

					// && binds tighter than ||, so this reads as (!filtered && Add) || (filtered
					// && Remove).
					if (!filtered && animData.type == PersonAnimationType.Add || filtered && animData.type == PersonAnimationType.Remove) {
						DOTween.Kill(animData.view, false);
						StopCoroutine(animData.coroutine);
						DestroyView(animData.view);

						animData.destination = null;
						animData.type = PersonAnimationType.None;

						animations.Remove(person);
					}
				}
			}

			// Only the last added person flies in visibly. With three added, entries 0 and 1 wait
			// silently and are inserted, and entry 2 gets a card animation.
			for (int i = 0; i < change.Added.Count; i++) {
				Person model = change.Added[i];

				animData = new PersonAnimation();
				animData.type = PersonAnimationType.None;
				animData.coroutine = StartCoroutine(AddCoroutine(model, animData, (i == change.Added.Count - 1)));
			}

			foreach (Person model in change.Removed) {
				animData = new PersonAnimation();
				animData.type = PersonAnimationType.None;
				animData.coroutine = StartCoroutine(RemoveCoroutine(model, animData));
			}
		}
		/// <summary>
		/// Writes the selection back to the collection so it survives a reload; a null selection is
		/// stored without rebuilding.
		/// </summary>
		private void OnViewSelected(Person person) {
			Collection.SetSelected<Person>("person", person);

			if (person != null) {
				OnStateChange();
			}
		}
		/// <summary>
		/// Rebuilds the two static cards from viewGroup's current index, creating, swapping or
		/// despawning each as the count and models require, and then sets sibling order.
		/// </summary>
		private void OnStateChange() {
			// With nobody left, both cards are despawned and OnPeopleCleared fires; the indicator
			// is updated first so it shows the empty state.
			if (Total == 0) {
				groupControls.Set(viewGroup.CurrentIndex, viewGroup.Count);

				if (topView != null) {
					DestroyView(topView);
					topView.onUp = null;
					topView.onDown = null;
					topView.onDrag = null;
					topView = null;
				}
				if (bottomView != null) {
					DestroyView(bottomView);
					bottomView = null;
				}

				OnPeopleCleared.Invoke();

				return;
			}

			int topIndex = viewGroup.CurrentIndex;
			int bottomIndex = viewGroup.CurrentIndex + 1;

			Person topModel = viewGroup.Get(topIndex);
			Person bottomModel = viewGroup.Get(bottomIndex);

			// The bottom card is not interactive and exists only when there are at least two
			// people; it is replaced whenever the next person changes.
			if (viewGroup.Count > 1 && bottomView == null) {
				bottomView = CreateView(bottomModel);

				if (bottomView != null) {
					bottomView.Interact = false;
				}
			}
			else if (viewGroup.Count > 1 && bottomView != null && bottomView.Model != bottomModel) {
				DestroyView(bottomView);

				bottomView = CreateView(bottomModel);

				if (bottomView != null) {
					bottomView.Interact = false;
				}
			}
			else if (viewGroup.Count < 2 && bottomView != null) {
				DestroyView(bottomView);
				bottomView = null;
			}

			if (viewGroup.Count > 0 && topView == null) {
				topView = CreateView(topModel);
			}
			else if (viewGroup.Count > 0 && topView != null && topView.Model != topModel) {
				topView.onUp = null;
				topView.onDown = null;
				topView.onDrag = null;

				DestroyView(topView);

				topView = CreateView(topModel);
			}
			else if (viewGroup.Count == 0 && topView != null) {
				topView.onUp = null;
				topView.onDown = null;
				topView.onDrag = null;

				DestroyView(topView);
				topView = null;
			}

			// Handlers are cleared before being added so repeated calls leave exactly one
			// subscription of each, whether or not the card was just created.
			if (topView != null) {
				topView.onUp = null;
				topView.onDown = null;
				topView.onDrag = null;

				topView.onUp += OnUpHandler;
				topView.onDown += OnDownHandler;
				topView.onDrag += OnDragHandler;
			}

			// Later SetAsLastSibling calls draw on top. The order is bottom card, controls, the
			// top card if not dragged, flying cards by start order, then the top card again while
			// dragged so the held card stays above everything.
			if (bottomView != null) {
				if (showBottomCard != bottomView.gameObject.activeSelf) {
					bottomView.gameObject.SetActive(showBottomCard);
				}

				bottomView.transform.SetAsLastSibling();
			}

			groupControls.transform.SetAsLastSibling();

			if (topView != null && !isDragging) {
				topView.transform.SetAsLastSibling();
			}

			List<PersonAnimation> animOrderList = animations.Values.OrderBy(x => x.order).ToList();
			foreach(PersonAnimation pAnim in animOrderList) {
				pAnim.view.transform.SetAsLastSibling();
			}

			if (topView != null && isDragging) {
				topView.transform.SetAsLastSibling();
			}

			groupControls.Set(viewGroup.CurrentIndex, viewGroup.Count);

			if (topView != null) {
				topView.Refresh();
			}
			if (bottomView != null) {
				bottomView.Refresh();
			}

			// The labor panel's handle is refreshed on every rebuild; its contents are not shown
			// here.
			Game.LaborView.HandleView.Refresh();
		}
		private void OnViewChange(GroupChange<Person> change) {
			OnStateChange();
		}
		/// <summary>
		/// The canvas sorting order is raised to 1000 while a card is held and set back to 100 on
		/// release. isDragging is set before the rebuild so the held card is drawn last.
		/// </summary>
		public void OnDownHandler(PointerEventData data, PersonView VIEW) {
			canvas.sortingOrder = 1000;

			AudioController.Play("card_pickup");
			isDragging = true;
			if (onDown != null) {
				onDown.Invoke(data, VIEW);
				OnStateChange();
			}
		}
		public void OnUpHandler(PointerEventData data, PersonView VIEW) {
			canvas.sortingOrder = 100;

			AudioController.Play("card_throw");
			isDragging = false;
			if (onUp != null) {
				onUp.Invoke(data, VIEW);
				OnStateChange();
			}
		}
		public void OnDragHandler(PointerEventData data, PersonView VIEW) {
			if (onDrag != null) {
				onDrag.Invoke(data, VIEW);
			}
		}
		/// <summary>
		/// Adds an energy modifier of -100000000 to the current person, then leaves the rebuild to
		/// LateUpdate through Refresh.
		/// </summary>
		public void Kill() {
			if (viewGroup.CurrentModel != null) {
				viewGroup.CurrentModel.Add(new EnergyModifier{
					Current = -100000000f
				});
			}

			Refresh();
		}
		public void CycleTo(Person MODEL) {
			viewGroup.Select(MODEL);
		}
		public void CycleRight() {
			viewGroup.NavigateRight();

			AudioController.Play("card_swap");
		}
		public void CycleLeft() {
			viewGroup.NavigateLeft();

			AudioController.Play("card_swap");
		}

		/// <summary>
		/// Returns null for a null model, which every caller checks or tolerates. Bird people get
		/// the bird prefab unless they already have an entry in modelToView. Position and scale are
		/// reset because the flight animations move and shrink these views.
		/// </summary>
		private PersonView CreateView(Person m) {
			if (m == null) {
				return null;
			}

			PersonView view = null;
			if  (m.Generated == "bird" && !modelToView.ContainsKey(m)) {
				view = PoolManager.Pools["views"].Spawn("PersonBirdView", containerTransform).GetComponent<PersonView>();
			}
			else {
				view = PoolManager.Pools["views"].Spawn("PersonView", containerTransform).GetComponent<PersonView>();
			}

			if (!view.gameObject.activeSelf) {
				view.gameObject.SetActive(true);
			}

			view.Init();
			view.Model = m;
			view.rectTransform.anchoredPosition = Vector2.zero;
			view.rectTransform.localScale = Vector3.one;

			return view;
		}
		/// <summary>
		/// Despawns only views the pool still counts as spawned, so handing the same card in twice,
		/// as can happen once RemoveCoroutine takes over topView, does not despawn it again.
		/// </summary>
		private void DestroyView(PersonView view) {
			if (view == null) {
				return;
			}

			if (PoolManager.Pools["views"].IsSpawned(view.transform)) {
				view.Clear();
				view.Model = null;
				PoolManager.Pools["views"].Despawn(view.transform);
			}
		}
		/// <summary>
		/// Each bird is first taken out of viewGroup and added back when its coroutine ends. Only
		/// the first four get a visible flight, spaced by 0.2s: with delay d they start at d,
		/// d+0.2, d+0.4 and d+0.6, and the fifth and later birds wait d+0.6 plus 1.3s and are added
		/// silently.
		/// </summary>
		public void AnimateBirds(List<Bird> birds, float delay) {
			int birdCount = 4;

			foreach(var bird in birds) {
				viewGroup.Remove(bird);

				PersonAnimation personAnimation = new PersonAnimation();
				personAnimation.type = PersonAnimationType.None;
				personAnimation.coroutine = StartCoroutine(AddBirdCoroutine(bird, personAnimation, delay, birdCount > 0));
				birdCount--;
				if (birdCount > 0) {
					delay += 0.2f;
				}
			}

			OnStateChange();
		}
		/// <summary>
		/// A visible bird card starts at the garden button at zero scale, waits its delay, then
		/// moves to the stack centre over 1.2s while growing to full size over 1.3s.
		/// </summary>
		private IEnumerator AddBirdCoroutine(Bird person, PersonAnimation personAnimation, float delay, bool display) {
			if (person == null) {
				yield break;
			}

			float moveDuration =1.2f;
			float scaleDuration = 1.3f;

			if (display) {
				personAnimation.type = PersonAnimationType.Add;
				personAnimation.view = CreateView(person);
				personAnimation.view.Interact = false;
				personAnimation.destination = GardenButton.instance.rectTransform;
				personAnimation.order = animations.Count;
				animations.Add(person, personAnimation);

				personAnimation.view.rectTransform.anchoredPosition = personAnimation.destination != null ? personAnimation.destination.position : Vector3.zero;
				personAnimation.view.rectTransform.localScale = Vector3.zero;

				yield return new WaitForSeconds(delay);

				Sequence seq = DOTween.Sequence();
				seq.Insert(0f, personAnimation.view.rectTransform.DOAnchorPos(Vector2.zero, moveDuration).SetEase(Ease.InOutSine));
				seq.Insert(0f, personAnimation.view.rectTransform.DOScale(Vector3.one, scaleDuration).SetEase(Ease.InOutSine));

				yield return seq.Play().WaitForCompletion();

				// The flying card is despawned before the person joins viewGroup, so the static
				// cards created afterwards replace it.
				DestroyView(personAnimation.view);

				animations.Remove(person);

				// While a card is held and there are at least two people, the bird goes after the
				// current card so the held card stays current; otherwise it goes at the current
				// index, or becomes the first entry.
				if (viewGroup.Count > 1 && isDragging) {
					if (isDragging) {
						viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex + 1));
					}
				}
				else if (viewGroup.Count > 0) {
					viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex));
				}
				else {
					viewGroup.Add(person);
				}

				person.FromLocation = null;
				person.ToLocation = null;

				personAnimation.view = null;
				personAnimation.coroutine = null;
				personAnimation.destination = null;
			}
			else {
				yield return new WaitForSeconds(delay+scaleDuration);

				viewGroup.Add(person);
			}
			viewGroup.Update();
		}
		/// <summary>
		/// Like the bird flight but faster (0.7s move, 0.9s scale), starting from the people
		/// counter of the panel the person came from, or from zero when FromLocation is null or not
		/// one of the four location types.
		/// </summary>
		private IEnumerator AddCoroutine(Person person, PersonAnimation personAnimation, bool display = true) {
			if (person == null) {
				yield break;
			}

			float moveDuration =0.7f;
			float scaleDuration = 0.8f;

			if (display) {
				personAnimation.type = PersonAnimationType.Add;
				personAnimation.view = CreateView(person);
				personAnimation.view.Interact = false;
				if (person.FromLocation != null) {	
					var exploreLocation = person.FromLocation as Explore;
					var forageLocation = person.FromLocation as Forage;
					var laborLocation = person.FromLocation as Labor;
					var buildLocation = person.FromLocation as Build;

					if (exploreLocation != null) {
						personAnimation.destination = Game.ExploreView.HandleView.PeopleStatView.transform as RectTransform;
					}
					else if (forageLocation != null) {
						personAnimation.destination = Game.ForageView.HandleView.PeopleStatView.transform as RectTransform;
					}
					else if (laborLocation != null) {
						personAnimation.destination = Game.LaborView.HandleView.PeopleStatView.transform as RectTransform;
					}
					else if (buildLocation != null) {
						personAnimation.destination = Game.BuildView.HandleView.PeopleStatView.transform as RectTransform;
					}
				}
				else {
					personAnimation.destination = null;
				}
				personAnimation.order = animations.Count;
				animations.Add(person, personAnimation);

				personAnimation.view.rectTransform.anchoredPosition = personAnimation.destination != null ? personAnimation.destination.position : Vector3.zero;
				personAnimation.view.rectTransform.localScale = Vector3.zero;

				personAnimation.view.rectTransform.DOKill();
				Sequence seq = DOTween.Sequence();
				seq.Insert(0f, personAnimation.view.rectTransform.DOAnchorPos(Vector2.zero, moveDuration).SetEase(Ease.InOutSine));
				seq.Insert(0f, personAnimation.view.rectTransform.DOScale(Vector3.one, scaleDuration + 0.1f).SetEase(Ease.InOutSine));
				seq.Play();

				// Resumes when the sequence is killed, which also happens on normal completion
				// under DOTween's default auto-kill.
				yield return seq.WaitForKill();

				DestroyView(personAnimation.view);

				animations.Remove(person);

				// Insertion mirrors the bird case: after the current card while dragging so the
				// held card keeps its place, at the current index otherwise, and at 0 into an
				// empty stack.
				if (viewGroup.Count > 0) {
					if (isDragging) {
						viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex + 1));
					}
					else {
						viewGroup.Insert(person, viewGroup.CalculateIndex(viewGroup.CurrentIndex));
					}
				}
				else {
					viewGroup.Insert(person, 0);
				}

				person.FromLocation = null;
				person.ToLocation = null;

				personAnimation.view = null;
				personAnimation.coroutine = null;
				personAnimation.destination = null;
			}
			else {
				// Non-displayed additions wait the scale time so they appear about when the
				// visible card lands.
				yield return new WaitForSeconds(scaleDuration);

				viewGroup.Insert(person, viewGroup.CurrentIndex);
			}
			viewGroup.Update();
		}
		/// <summary>
		/// Flies a leaving person's card toward the people counter of the panel they were sent to.
		/// </summary>
		private IEnumerator RemoveCoroutine(Person person, PersonAnimation personAnimation) {
			if (person == null) {
				yield break;
			}

			personAnimation.type = PersonAnimationType.Remove;

			// If the leaving person is the current card, the existing top view is taken over and
			// topView cleared. The rebuild triggered by Update then makes a new top card instead
			// of despawning the one being animated.
			if (viewGroup.CurrentModel == person) {
				personAnimation.view = topView;
				topView = null;
			}
			else {
				personAnimation.view = CreateView(person);
			}

			personAnimation.view.Interact = false;
			viewGroup.Remove(person);
			viewGroup.Update();

			if (person.ToLocation != null) {
				var exploreLocation = person.ToLocation as Explore;
				var forageLocation = person.ToLocation as Forage;
				var laborLocation = person.ToLocation as Labor;
				var buildLocation = person.ToLocation as Build;

				if (exploreLocation != null) {
					personAnimation.destination = Game.ExploreView.HandleView.PeopleStatView.transform as RectTransform;
				}
				else if (forageLocation != null) {
					personAnimation.destination = Game.ForageView.HandleView.PeopleStatView.transform as RectTransform;
				}
				else if (laborLocation != null) {
					personAnimation.destination = Game.LaborView.HandleView.PeopleStatView.transform as RectTransform;
				}
				else if (buildLocation != null) {
					personAnimation.destination = Game.BuildView.HandleView.PeopleStatView.transform as RectTransform;
				}
			}
			else {
				personAnimation.destination = null;
			}
			Vector3 endPos = personAnimation.destination != null ? personAnimation.destination.position : Vector3.zero;
			// Dictionary.Add requires that the person has no entry yet; the cancellation loop in
			// OnModelChange clears conflicting entries before new coroutines start.
			animations.Add(person, personAnimation);

			GenieEffect effect = null;
			Vector2 targetPoint = Vector2.zero;

			// Dead people are not given the genie effect. For the rest, the card is hidden and the
			// effect plays in its place.
			if (!personAnimation.view.Model.IsDead()) {
				effect = EffectsView.GenieEffect(canvas, personAnimation.view.rectTransform);
				if (effect != null) {
					effect.Visibility = false;
				}
				if (personAnimation.view.gameObject.activeSelf) {
					personAnimation.view.gameObject.SetActive(false);
				}
				
				if (effect != null) {
					effect.Visibility = true;
					// The viewport point, from 0 to 1, is mapped to -1 to 1 for the effect: a
					// viewport point of (0.75, 0.25) becomes (0.5, -0.5).
					targetPoint = Camera.main.WorldToViewportPoint(endPos);
					targetPoint.x = (targetPoint.x*2f)-1f;
					targetPoint.y = (targetPoint.y*2f)-1f;
					effect.Animate(targetPoint);
				}
			}
			
			// Waits a single frame before cleanup, so the card is despawned right after the effect
			// starts and the effect runs on without it.
			yield return null;

			person.FromLocation = null;
			person.ToLocation = null;

			animations.Remove(person);
			DestroyView(personAnimation.view);

			personAnimation.coroutine = null;
			personAnimation.destination = null;
			personAnimation.view = null;
		}
		/// <summary>
		/// Only sets a flag, so any number of calls in a frame collapse into one rebuild in
		/// LateUpdate.
		/// </summary>
		public override void Refresh() {
			shouldRefresh = true;
		}
		public void LateUpdate() {
			if (shouldRefresh)
			{
				shouldRefresh = false;
				OnStateChange();
				modelGroup.Load();
				groupControls.Set(viewGroup.CurrentIndex, viewGroup.Count);
				// Walks all loaded people, not just filtered ones: dead people who are available
				// and not healing are rehabilitated, and busy people whose assignment fails
				// Work.Verify are removed from their location.
				for(int i = modelGroup.AllModels.Count - 1; i >= 0; i--) {
					var person = modelGroup.AllModels[i];
					if (person.IsAvailable() && person.IsDead() && !person.IsHealing()) {
						Commands.Rehabilitate(person);
					}
					if (person.IsBusy() && !Work.Verify(person)) {
						Work.Remove(person.Assignment.Location, person);
					}
				}
			}
		}
	}

	public class ResourceListView : BasicGroupView<Resource, ResourceView> {
		[SerializeField]
		protected RectTransform shopButton;
		[SerializeField]
		protected string groupViewNameGems;
		public List<string> Order;

		protected override void Awake() {
			// Filled before base.Awake so the list exists before anything the base class does on
			// wake. Only ids listed here get a view, and this order sets their display order.
			Order = new List<string>(){"resource_food", "resource_wood", "resource_stone", "resource_rope", "resource_metal", "resource_coal", "resource_gem"};
			base.Awake();
		}
		protected override bool CreationChecker(Resource model) {
			return Order.Contains(model.Id);
		}
		protected override bool VisibiltyChecker(Resource model) {
			return !model.IsLocked();
		}
		/// <summary>
		/// Selection does nothing for resources.
		/// </summary>
		public override void Select(Resource model) {
		}
		/// <summary>
		/// Runs Refresh before the lookup and returns null for a resource with no view. A found
		/// view has Delay(2.5f) applied.
		/// </summary>
		public ResourceView GetView(Resource model) {
			Refresh();
			
			ResourceView view = null; 
			modelToViewDictionary.TryGetValue(model, out view);

			if (view != null) {
				view.Delay(2.5f);
			}
			return view;
		}

		/// <summary>
		/// Views are sorted by their id's position in Order; ids missing from Order would sort
		/// first with index -1, but CreationChecker keeps them out. Each view's sibling index
		/// equals its sorted position because offset stays 0.
		/// </summary>
		protected override void ProcessViews() {
			base.ProcessViews();

			if (viewList == null || viewList.Count == 0) {
				return;
			}

			int offset = 0;

			viewList = viewList.OrderBy(a => Order.IndexOf(a.Model.Id)).ToList();

			viewList.ForEach(item => {				
				if (item.Model.IsLocked() == item.gameObject.activeSelf) {
					item.gameObject.SetActive(item.Model.IsLocked());
				}
				
				int index = viewList.IndexOf(item) + offset;
				item.transform.SetSiblingIndex(index);
			});
			// The shop button shares the container, so it is given sibling index viewList.Count-1
			// after the resource views are placed.
			shopButton.SetSiblingIndex(viewList.Count-1);
		}
		/// <summary>
		/// Gems use the prefab named by groupViewNameGems and other resources the default group
		/// prefab. The view is spawned inactive, and the dictionary check keeps it to one view per
		/// resource.
		/// </summary>
		public override void Add(Resource model) {
			if (!modelToViewDictionary.ContainsKey(model)) {
				ResourceView view = PoolManager.Pools["views"].Spawn(model.Id == "resource_gem" ? groupViewNameGems : groupViewName, containerTransform).GetComponent<ResourceView>();
				view.gameObject.SetActive(false);
				view.Init();
				view.Model = model;

				modelToViewDictionary.Add(model, view);
			}
		}
		public override void Add(ResourceView view) {
			base.Add(view);
		}
		public override void Remove(ResourceView view) {
			base.Remove(view);
		}
		public override void Refresh(ResourceView view) {
			base.Refresh(view);
		}
		public void OnClick() {
			Game.ShopView.Open(ShopItemType.Resource);
		}
	}
}
