/*
 * Shows a Kongregate connect button with a reward badge, and grants a one-time gem reward on the
 * first update that finds the player logged in. Start wires clicks and connection updates only for
 * an enabled connection and always listens for localization changes. It then runs OnUpdate once,
 * so the badge is set and any pending grant happens at start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class KongregateButton : UIBehaviour
{
	#region VARIABLES

	[SerializeField] private Button button;
	[SerializeField] private TMPro.TextMeshProUGUI text;
	[SerializeField] private RectTransform reward;

	private KongregateConnection connection;

	#endregion VARIABLES

	#region MONOBEHAVIOUR

	protected override void Start()
	{
		connection = SocialManager.GetConnection<KongregateConnection>();

		if (connection == null || !connection.isEnabled)
		{
			button.enabled = false;
		}
		else
		{
			button.onClick.AddListener(OnClick);
			connection.OnUpdate.AddListener(OnUpdate);
		}

		Localization.OnUpdate.AddListener(OnUpdate);

		OnUpdate();
	}

	protected override void OnDestroy()
	{
		if (connection)
		{
			connection.OnUpdate.RemoveListener(OnUpdate);
		}
		connection = null;
		button.onClick.RemoveAllListeners();
		Localization.OnUpdate.RemoveListener(OnUpdate);
	}

	#endregion MONOBEHAVIOUR
	#region METHODS

	private void OnClick()
	{
		if (connection)
		{
			connection.Connect();
		}
	}

	/// <summary>
	/// Once the player has logged in, the 25 gem reward is granted once per save, guarded by the
	/// world flag.
	/// </summary>
	private void OnUpdate()
	{
		if (connection != null && connection.IsLoggedIn && !Collection.GameData.World.HasKongregateReward)
		{
			// The flag is set before the gems are added, so any OnUpdate that runs afterwards
			// skips this block.
			Collection.GameData.World.HasKongregateReward = true;

			ItemModifier modifier = new ItemModifier();
			modifier.Item = Collection.GetObject<Resource>("resource_gem");
			modifier.Current = 25;
			modifier.Item.Change(modifier.Add(), ResourceChangeType.Gain);

			// A locked gem resource is unlocked after the gain, and then the resources view is
			// refreshed to reflect the new amount.
			if (modifier.Item.IsLocked())
			{
				modifier.Item.Unlock();
			}

			Game.ResourcesView.Refresh();

			ToastView.AddToastMessage(string.Format(Localization.Get(212), 25), 2.5f);
		}

		// The reward badge shows until the reward is granted.
		reward.gameObject.SetActive(!Collection.GameData.World.HasKongregateReward);

	}

	#endregion METHODS
}
