/*
 * Shows the people button only once the tutorial allows "people", and opens the shop at its person
 * category.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public class PeopleButton : UIBehaviour
{
	private CanvasGroup canvasGroup;

	public static PeopleButton instance;

	public RectTransform rectTransform;

	protected override void Awake()
	{
		base.Awake();
		// The latest Awake wins, so only one button should exist at a time.
		instance = this;
	}

	protected override void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		// Updates the button on every tutorial change, and once at start for the current state.
		DriftwoodIsland.Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
		OnTutorialUpdate();
	}

	private void OnTutorialUpdate()
	{
		canvasGroup.interactable = DriftwoodIsland.Game.Instance.TutorialCanOpen("people");
		// When the tutorial blocks it, the button is fully transparent as well as not clickable.
		canvasGroup.alpha = (canvasGroup.interactable ? 1 : 0);
	}

	public void OnClick()
	{
		DriftwoodIsland.Game.ShopView.Open(ShopItemType.Person);
	}
}
