/*
 * Defines a card descriptor and reward tuning values for rarity and essence, loaded from JSON
 * through Unity's JsonUtility with fallback to the field defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DriftwoodIsland {
	public struct CardInfo{
		public DriftwoodIsland.Data.RarityType rarityType;
		public CardType cardType;
		public DriftwoodIsland.Data.SkillType birdType;

		public override string ToString(){
			return string.Format("[BoosterCard] -  BoosterType: {0}, RarityType: {1}, BirdType: {2}", cardType, rarityType, birdType);
		}

	}

	[Serializable]
	public class RewardSettings {
		/// <summary>
		/// The three default rarity chances sum to 1.0 (0.7 + 0.24 + 0.06).
		/// </summary>
		public List<float> rarityChances = new List<float>{0.7f, 0.24f, 0.06f};
		public List<float> rarityMultipliers = new List<float>{0.4f, 0.8f, 2f};
		public List<float> essenceReward = new List<float>{10, 40, 200};
		public float essenceChanceInPurchase = 0.4f;
		public float essenceChanceInPlay = 0.5f;

		public static RewardSettings FromJson(string json) {
			RewardSettings result = new RewardSettings();
			// If parsing throws, the exception is logged and the defaults built above are returned
			// instead.
			try {
				result = JsonUtility.FromJson<RewardSettings>(json);
			
			} catch (Exception e) {
				Debug.LogException(e);
			}

			return result;
		}
	}
}
