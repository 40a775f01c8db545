/*
 * Wraps Game Center as a social connection. It keeps a static map from the game's achievement ids
 * to numbered store ids. Init runs once per manager, and Connect and AchievementsPush check the
 * enabled, achievement and login flags before acting.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms.GameCenter;

public class GamecenterConnection : BaseConnection {


	/// <summary>
	/// Static, so every instance shares it. Keys are achievement ids, and the values are
	/// three-digit store ids that count up from 001.
	/// </summary>
	private static Dictionary<string, string> storeIds = new Dictionary<string, string>();

	#region Init

	public override void Init(SocialManager MANAGER) {
		// A second Init is ignored while a manager is held. Destroy clears the manager, which
		// allows Init to run again.
		if (manager != null) {
			return;
		}
		base.Init(MANAGER);

		isEnabled = false;
		if (isEnabled == false) {
			return;
		}

		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
		if (connectOnInit && UnityEngine.Social.localUser.authenticated == false) {
			Connect();
		}

		storeIds.Add("achievement_hefty_eater_1", "001");
		storeIds.Add("achievement_hefty_eater_2", "002");
		storeIds.Add("achievement_hefty_eater_3", "003");
		storeIds.Add("achievement_logroller_1", "004");
		storeIds.Add("achievement_logroller_2", "005");
		storeIds.Add("achievement_logroller_3", "006");
		storeIds.Add("achievement_tailor_1", "007");
		storeIds.Add("achievement_tailor_2", "008");
		storeIds.Add("achievement_tailor_3", "009");
		storeIds.Add("achievement_chiseler_1", "010");
		storeIds.Add("achievement_chiseler_2", "011");
		storeIds.Add("achievement_chiseler_3", "012");
		storeIds.Add("achievement_gold_digger_1", "013");
		storeIds.Add("achievement_gold_digger_2", "014");
		storeIds.Add("achievement_gold_digger_3", "015");
		storeIds.Add("achievement_miner_1", "016");
		storeIds.Add("achievement_miner_2", "017");
		storeIds.Add("achievement_miner_3", "018");
		storeIds.Add("achievement_brawler_1", "019");
		storeIds.Add("achievement_brawler_2", "020");
		storeIds.Add("achievement_brawler_3", "021");
		storeIds.Add("achievement_adventurer_1", "022");
		storeIds.Add("achievement_adventurer_2", "023");
		storeIds.Add("achievement_adventurer_3", "024");
		storeIds.Add("achievement_architect_1", "025");
		storeIds.Add("achievement_architect_2", "026");
		storeIds.Add("achievement_architect_3", "027");
		storeIds.Add("achievement_taskmaster_1", "028");
		storeIds.Add("achievement_taskmaster_2", "029");
		storeIds.Add("achievement_taskmaster_3", "030");
		storeIds.Add("achievement_part_role_1", "031");
		storeIds.Add("achievement_part_role_2", "032");
		storeIds.Add("achievement_part_role_3", "033");
		storeIds.Add("achievement_chum_1", "034");
		storeIds.Add("achievement_chum_2", "035");
		storeIds.Add("achievement_chum_3", "036");
		storeIds.Add("achievement_toolsmith_1", "037");
		storeIds.Add("achievement_toolsmith_2", "038");
		storeIds.Add("achievement_toolsmith_3", "039");
		storeIds.Add("achievement_healer_1", "040");
		storeIds.Add("achievement_healer_2", "041");
		storeIds.Add("achievement_healer_3", "042");
		storeIds.Add("achievement_consumer_1", "043");
		storeIds.Add("achievement_consumer_2", "044");
		storeIds.Add("achievement_consumer_3", "045");
		storeIds.Add("achievement_developer_1", "046");
		storeIds.Add("achievement_developer_2", "047");
		storeIds.Add("achievement_developer_3", "048");
		storeIds.Add("achievement_hunt_1", "049");
		storeIds.Add("achievement_hunt_2", "050");
		storeIds.Add("achievement_hunt_3", "051");
	}

	#endregion

	/// <summary>
	/// Connect returns early while this is true.
	/// </summary>
	private bool _authenticating;


	#region Achieved

	public void AchievementsPush(List<Achievement> DATA) {
		// Requires the connection to be enabled, to support achievements and to be logged in.
		if (isEnabled == false || hasAchievements == false || IsLoggedIn == false) {
			return;
		}
	}

	#endregion

	#region BaseConnection

	public override bool IsConnected {
		get { return isEnabled; }
	}

	public override bool IsLoggedIn {
		get { return false; }
	}

	public override void Connect() {
		if (isEnabled == false) {
			return;
		}

		if (_authenticating) {
			return;
		}
	}

	public override void Logout() {
	}

	#endregion
}
