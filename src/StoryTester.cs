/*
 * Debug panel that acts when its button is clicked. With a story id, it starts that story at a
 * location; with no story id, it sends the first person in the people view to work at that
 * location.
 */
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryTester : MonoBehaviour {
	#region Variables (Unity Inspector)
	[SerializeField]
	protected InputField locationInputField;

	[SerializeField]
	protected InputField storyInputField;

	[SerializeField]
	protected Button startButton;
	#endregion

	#region Methods (Initialization)
	private void Awake() {
		// Wired in Awake so the handler is in place before the first click.
		startButton.onClick.AddListener(OnClick);
	}
	#endregion

	#region Methods
	private void Start() {

	}

	private void Update() {

	}

	private void OnClick() {
		string storyId = storyInputField.text;
		string locationId = locationInputField.text;
		// Nothing happens without a location id or at least one person in the people group.
		if (string.IsNullOrEmpty(locationId)) { return; }
		if (PeopleView.Group.Count == 0) { return; }
		List<Person> people = new List<Person>() { PeopleView.Group.Get(0) };
		Location loc = Collection.GetObject<Location>(locationId);
		if (!string.IsNullOrEmpty(storyId)) {
			Commands.CreateStory(storyId, loc, people);
		} else {
			loc.Unlock();
			foreach (Person person in people) {
				Work.Add(loc, person);
			}
			// Work is queued and sent, then rushed at that location, and both views are redrawn to
			// show the result.
			Work.SendAll();
			Work.Rush(loc);
			PeopleView.Refresh();
			ExploreView.Refresh();
		}
	}
	#endregion

}
