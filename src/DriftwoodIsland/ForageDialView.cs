/*
 * Shows forage entries on a horizontal dial, spawning one pooled ForageView per Forage model.
 * Every model whose Generated value matches the potion heal type shares one StackableForageView
 * instead, created on first need and despawned once its last model is removed.
 * modelToViewDictionary maps models to views, and viewList holds the views currently shown.
 * ProcessViews sorts viewList by item category and reorders the container's children to match.
 * Opening and closing the dial toggles the scroll viewport, and handle presses are ignored while
 * the explore, labor or build views are open or the tutorial blocks opening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using System.Linq;
using UnityEngine.Purchasing;

namespace DriftwoodIsland
{
	public class ForageDialView : HorizontalDialView<Forage, ForageView>
	{
		[SerializeField]
		protected ForageHandleView handleView;

		/// <summary>
		/// Shared view for all potion models; null while no potion is held, which PotionCount and
		/// CurrentPotion report as 0 and null.
		/// </summary>
		private StackableForageView stackablePotions = null;
		protected BasicTagManager <ForageView> tagManager = new BasicTagManager<ForageView>();
		protected BasicTagManager<ForageView> holderTagManager = new BasicTagManager<ForageView>();


		public bool CanHeal
		{
			get{

				return Data.Collection.GameData.World.UseHeal;
			}
		}

		public int PotionCount
		{
			get{
				if (stackablePotions == null){
					return 0;
				}
				return stackablePotions.Count;
			}
		}

		public Forage CurrentPotion
		{
			get{
				if (stackablePotions == null){
					return null;
				}
				return stackablePotions.Model;
			}
		}
		public override void Init ()
		{
			// The distances below are set after base.Init, so they replace anything the base class
			// assigns; the dial's end and hidden distances are both 130.
			base.Init ();

			handleStartDistance = 2;
			handleEndDistance = 8;
			handleHiddenDistance = 100;

			dialStartDistance = 0;
			dialEndDistance = 130;
			dialHiddenDistance = 130;


		}

		void OnBackButtonClick ()
		{
			if (IsOpen)
			{
				Close();
			}
		}

		protected override void ProcessViews ()
		{
			if (viewList == null || viewList.Count == 0)
			{
				return;
			}
			// Sort keys are: potion stack 100, generated items 5 (or 4 when Generated is "pearl"),
			// Buff 3, Tool 2, Hat 1, and anything else or a null item 0. OrderByDescending is
			// stable, so equal keys keep their previous order; a pearl item therefore lands after
			// other generated items and before buffs.
			viewList = viewList.OrderByDescending((ForageView view) => {

				if (view == stackablePotions)
				{
					return 100;
				}
				else
				{
					var ia = view.Model.ItemAmount;
					var item = ia.Item;
					if (item == null)
					{
						return 0;
					}
					bool isGenerated = !string.IsNullOrEmpty(item.Generated);
					if (isGenerated)
					{
						bool isTemporal = item.Generated == "pearl"; 
						return isTemporal ? 4 : 5;
					}
					else // is not generated
					{
						if (item is Buff)
						{
							return 3; 
						}
						else if(item is Tool)
						{
							return 2; 
						}
						else if(item is Hat)
						{
							return 1; 
						}
					}
				}

				return 0;
			
			}).ToList();
			// Sibling indices start at 4, so the container's first four children stay ahead of
			// every sorted view; for example, the third view gets index 6.
			int offset = 4;

			for (int i = 0; i < viewList.Count; i++)
			{
				var view = viewList[i];
				view.transform.SetSiblingIndex(i + offset);

			}
		}

		protected override void OnContainerStartDrag (PointerEventData data)
		{
			if (Game.Instance.TutorialMustSelectInGroup("forage"))
			{
				return;
			}
			base.OnContainerStartDrag (data);
		}

		protected override bool CreationChecker (Forage model)
		{
			// A model gets a view only when it is unlocked and, if it has consumables, its
			// ItemAmount is not empty; otherwise its Amount must not be full.
			if (!model.IsLocked ()) {
				if (model.HasConsumables ()) {
					if (!model.ItemAmount.IsEmpty ()) {
						return true;
					}
				} else {
					if (!model.Amount.IsFull ()) {
						return true;
					}
				}
			}
			return false;
		}

		protected override bool VisibiltyChecker (Forage model)
		{
			return CreationChecker (model);
		}

		public override void Add (Forage model)
		{
			// Models already mapped are ignored, so repeated adds neither spawn a second view nor
			// add a potion to the stack twice.
			if (!modelToViewDictionary.ContainsKey(model)) {
				if (model.Generated == BuffHelper.HealType.Potion.ToString()) {
					if (stackablePotions == null) {
						stackablePotions = PathologicalGames.PoolManager.Pools ["views"].Spawn ("StackableForageView", containerTransform).GetComponent <StackableForageView> ();
						stackablePotions.gameObject.SetActive (true);
						stackablePotions.Init ();
					}
					modelToViewDictionary.Add (model, stackablePotions);
					stackablePotions.Add (model);

				} else {
					var view = PathologicalGames.PoolManager.Pools ["views"].Spawn (groupViewName, containerTransform).GetComponent <ForageView> ();
					view.gameObject.SetActive (true);
					view.Init ();
					view.Model = model;
					modelToViewDictionary.Add (model, view);

				}
			}
		}

		public override void Add (ForageView view)
		{
			if (viewList.Contains (view)) {
				return;
			}
			// The potion stack is never shown while empty.
			if (view == stackablePotions && stackablePotions.Count == 0) {
				return;
			}
			view.transform.SetParent (containerTransform, false);
			if (!view.gameObject.activeSelf) {
				view.gameObject.SetActive (true);
			}
			viewList.Add (view);
			view.Refresh ();
		}

		public override void Remove (ForageView view)
		{
			if (!viewList.Contains (view)) {
				return;
			}
			// The stack stays listed while it still holds more than one potion.
			if (view == stackablePotions && stackablePotions.Count > 1) {
				return;
			}
			if (view.gameObject.activeSelf) {
				view.gameObject.SetActive (false);
			}
			viewList.Remove (view);
		}

		public override void Remove (Forage model)
		{	
			ForageView view = null;
			// Non-potion views are cleared and returned to the pool. A potion model is only taken
			// off the shared stack, which is despawned and reset to null once its count reaches
			// zero, so the next potion Add spawns a fresh stack.
			if (modelToViewDictionary.TryGetValue (model, out view)) {
				
				if (view != stackablePotions) {
					view.Clear ();
					PathologicalGames.PoolManager.Pools ["views"].Despawn (view.transform);
					modelToViewDictionary.Remove (model);
				} else {
					stackablePotions.Remove (model);
					modelToViewDictionary.Remove (model);
					if (stackablePotions != null && stackablePotions.Count == 0) {
						view.Clear ();
						PathologicalGames.PoolManager.Pools ["views"].Despawn (view.transform);
						stackablePotions = null;
					}
				}
			}
		}

		protected override void Awake ()
		{
			// References are wired before base.Awake runs, and the viewport starts hidden until
			// the dial opens.
			bgo = handleView;
			dialView = this;
			scrollRect = scrollTransform.GetComponent<ScrollRect> ();
			scrollRect.viewport.gameObject.SetActive(false);
			base.Awake ();
		}

		protected override void OnHandleDown (PointerEventData data)
		{
			if (Game.ExploreView.IsOpen || Game.LaborView.IsOpen || Game.BuildView.IsOpen)
			{
				return;
			}

			if (!Game.Instance.TutorialCanOpen("forage"))
			{
				return;
			}

			base.OnHandleDown (data);
		}

		public IEnumerator BurnDelay (float preDelay, float postDelay, float burnDuration, bool useDurationInDelay = false)
		{
			// Waits preDelay, spawns a burn effect at the handle and floats it up 40 units over
			// just under burnDuration, then waits postDelay. With useDurationInDelay the last wait
			// also covers the burn, e.g. postDelay 0.5 and burnDuration 1 give 1.5 s.
			yield return new WaitForSeconds(preDelay);

			if (useDurationInDelay) {
				postDelay += burnDuration;
			}

			var item = EffectsView.Burn (handleCanvas, handleTransform);
			StartCoroutine (item.BurnDelay (burnDuration));
			item.transform.DOBlendableMoveBy(new Vector2 (0, 40), burnDuration - 0.01f, false).SetEase(Ease.InExpo);

			yield return new WaitForSeconds(postDelay);
		}

		public override IEnumerator CloseHandleForBurn (float preDelay, float postDelay)
		{
			// Snaps the handle to its hidden position without animation and resets every handle
			// and empty-state flag to closed, then waits both delays together.
			handleTransform.anchoredPosition = new Vector2 (-handleHiddenDistance, 0);
			isHandleClosed = true;
			isHandleOpen = false;
			tryToOpenHandle = false;
			tryToCloseHandle = false;

			isEmptyClosed = true;
			isEmptyOpen = false;
			tryToOpenEmpty = false;
			tryToCloseEmpty = false;

			yield return new WaitForSeconds(preDelay + postDelay);
		}

		protected override IEnumerator OpenDialStart ()
		{
			// The viewport is shown and the views refreshed before the base open sequence starts.
			scrollRect.viewport.gameObject.SetActive(true);

			Refresh();
			return base.OpenDialStart ();
		}

		protected override IEnumerator CloseDialEnd ()
		{
			scrollRect.viewport.gameObject.SetActive(false);
			return base.CloseDialEnd ();
		}

	}
}
