/*
 * Card for a survivor that can be dragged onto locations. Pointer down, up and drag events are
 * passed on to the onDown, onUp and onDrag callbacks supplied by the owner, but only while the
 * tutorial allows this person to be deployed. SetPotentialDrop highlights the skill that the
 * hovered location uses and fades the others. Init spawns a pooled character view. Clear returns
 * it to the pool, and also drops all callbacks and restores interaction so the card can be reused.
 */
using DriftwoodIsland.Data;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using OblaVan;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class PersonView : ContainerView<Person>, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler, IDragHandler, IDropHandler
	{
		public Vector3 dragVelocity;
		public RectTransform rectTransform;

		public UnityAction<PointerEventData, PersonView> onDrag;
		public UnityAction<PointerEventData, PersonView> onUp;
		public UnityAction<PointerEventData, PersonView> onDown;
		
		[SerializeField] private Image back;
		[SerializeField] private TextMeshProUGUI personName;
		[SerializeField] private RectTransform characterContainer;
		[SerializeField] private EnergyView energyView;
		[SerializeField] private SkillListView skillListView;

		private CharacterView characterView;
		private Location _potentialDropLocation;
		
		public bool Interact
		{
			// Interact turns the back image's raycast target on or off.
			get { return back.raycastTarget; }
			set { back.raycastTarget = value; }
		}
	
		public void OnPointerDown (PointerEventData eventData)
		{
			// When the tutorial does not allow deploying, the event is dropped before it reaches
			// the owner's callback.
			if(!Game.Instance.TutorialCanDeploy(null, Model))
			{
				return;
			}
				
			if(onDown != null)
			{
				onDown(eventData, this);
			}
		}
    
		public void OnPointerUp (PointerEventData eventData)
		{
			if(!Game.Instance.TutorialCanDeploy(null, Model))
			{
				return;
			}
				
			if(onUp != null)
			{
				onUp(eventData, this);
			}
		}
    
		public new void OnDrag (PointerEventData eventData)
		{
			if(!Game.Instance.TutorialCanDeploy(null, Model))
			{
				return;
			}
				
			if(onDrag != null)
			{
				onDrag(eventData, this);
			}
		}
    
		public void OnDrop (PointerEventData eventData)
		{}
    
		public void OnPointerClick (PointerEventData eventData)
		{}

		protected override void Awake ()
		{
			base.Awake ();
			
			rectTransform = transform as RectTransform;
		}

		public override void Init ()
		{
			base.Init ();
			
			if(characterView == null)
			{
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<CharacterView>();
				characterView.transform.localScale = Vector2.one;
				
				RectTransform rT = characterView.transform as RectTransform;
				
				// Anchored at bottom centre so the character stands on the container's lower edge.
				rT.anchorMin = rT.anchorMax = new Vector2 (0.5f, 0f);
				rT.anchoredPosition = Vector2.zero;
				
				characterView.Init ();
			}
		}

		public void SetPotentialDrop(Location LOCATION)
		{
			// Passing the same location again returns early, so the fade tweens are not restarted.
			if(_potentialDropLocation == LOCATION)
			{
				return;
			}
			
			_potentialDropLocation = LOCATION;
			
			if(_potentialDropLocation == null)
			{
				skillListView.HighliteSkill(SkillType.None);
			}
			else if(LOCATION is Explore)
			{
				// On an Explore location, the fight skill is highlighted when an enemy with a
				// person is present, and the explore skill otherwise.
				var enemy = (LOCATION as Explore).GetEnemy();
				if(enemy != null && enemy.person != null)
				{
					skillListView.HighliteSkill(SkillType.FIGHT);					
				}
				else
				{
					skillListView.HighliteSkill(SkillType.EXPLORE);	
				}
			}
			else if(LOCATION is Forage)
			{
				skillListView.HighliteSkill(SkillType.FORAGE);
			}
			else if(LOCATION is Build)
			{
				skillListView.HighliteSkill(SkillType.BUILD);
			}
			else if(LOCATION is Labor)
			{
				// Labor locations highlight the forage skill as well.
				skillListView.HighliteSkill(SkillType.FORAGE);
			}
			else
			{
				skillListView.HighliteSkill(SkillType.None);
			}
		}

		public override void OnModelChange ()
		{
			base.OnModelChange ();
			
			// Init runs first so that Refresh has a character view to update.
			if(characterView == null)
			{
				Init ();
			}
			
			Refresh ();
		}
		
		public override void Refresh ()
		{
			if(Model == null)
			{
				return;
			}
			
			base.Refresh ();
			
			// A positive id selects localized text; otherwise the stored title is used as is.
			string titleStr = (Model.DescriptionInfo.TitleId > 0 ? Localization.Get (Model.DescriptionInfo.TitleId) : Model.DescriptionInfo.Title);
			string descriptionStr = (Model.DescriptionInfo.DescriptionId > 0 ? Localization.Get (Model.DescriptionInfo.DescriptionId) : Model.DescriptionInfo.Description);
			
		    personName.text = string.Format ("{0}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", titleStr, descriptionStr);

			energyView.Energy = Model.Energy;
			skillListView.Person = Model;

			if(characterView != null)
			{
				characterView.Person = Model;
				characterView.Refresh ();
			}
		}
		
		public override void Clear ()
		{
			onDrag = null;
			onUp = null;
			onDown = null;
			
			Interact = true;
			
			// Passing null resets the highlight so that every skill is at full opacity.
			SetPotentialDrop(null);

			if(characterView != null)
			{
				PoolManager.Pools["views"].Despawn(characterView.transform);
				characterView.Clear ();
				characterView = null;	
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
		}

		public void OnPointerExit(PointerEventData eventData)
		{
		}

		public void OnSelect(BaseEventData eventData)
		{
		}
    }
}
