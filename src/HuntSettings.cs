/*
 * Holds tunable hunt configuration: reward tables, premade fights and the enemy spawn list with
 * level ranges. RandomEnemy picks a spawn eligible for a level, weighted by each spawn's Chance.
 * Create returns a premade fight that matches both tier and level, or else rolls two values from
 * which it derives enemy energy, fight skill and a win chance. Energy and skill use linear
 * formulas scaled by level and tier; the chance comes from a banded lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct HuntRewardItem
{
	public HuntRewardType Type;
	public int Chance;
	public int Amount;
	/// <summary>
	/// Id is excluded from serialization, so it is not stored with the other reward fields.
	/// </summary>
	[NonSerialized]
	public string Id;

	public override string ToString()
	{
		return string.Format("[HuntRewardItem] Type: {0}, Chance: {1}, Amount: {2}, Id:{3}",
			Type, Chance, Amount, Id);
	}
}

[System.Serializable]
public class HuntSettings
{
	/// <summary>
	/// These bound what CalculateChance returns: band results run from 10 upward, 90 sits above the
	/// last border, and 50 is returned only when no borders exist.
	/// </summary>
	private const float DEFAULT_CHANCE = 50f;
	private const float MIN_CHANCE = 10f;
	private const float MAX_CHANCE = 90f;


	public TimeSpan HuntDuration;
	public TimeSpan HuntCooldown;

	/// <summary>
	/// The h values feed CalculateEnergy: a base plus level times tier coefficient times factor
	/// times a steepness term that grows with the roll.
	/// </summary>
	public float hZero = 100f;
	public float hSFactor = 1.5f;
	public float hSteep = 40f;
	public float hRoll = 2f;

	/// <summary>
	/// The f values play the same roles for CalculateFightSkill.
	/// </summary>
	public float fZero = 15f;
	public float fSFactor = 0.01f;
	public float fSteep = 9f;
	public float fRoll = 0.9f;

	public float rushCost = 50f;
	public int _huntDuration = 21600;
	public int _huntCooldown = 10800;
	public int ScalingLevelCap = 100;
	/// <summary>
	/// Ascending band edges for CalculateChance; each band between two neighbours maps to its own
	/// range of ten chance points.
	/// </summary>
	public List<float> chanceBorders = new List<float> { 0f, 3f, 7f, 10f, 27f, 44f, 70f, 80f, 90f };
	/// <summary>
	/// Indexed by tier minus 1, so with three entries only tiers 1 to 3 are valid; any other tier
	/// throws ArgumentOutOfRangeException in the calculators.
	/// </summary>
	public List<float> tierCoef = new List<float> { 1f, 1.5f, 2f };
	public List<HuntReward> Reward = new List<HuntReward>
	{
		new HuntReward
		{
			Rewards = new List<HuntRewardItem>
			{
				new HuntRewardItem { Type = HuntRewardType.Resource, Chance = 10, Amount = 10},
			}
		},
		new HuntReward
		{
			Rewards = new List<HuntRewardItem>
			{
				new HuntRewardItem { Type = HuntRewardType.Resource, Chance = 10, Amount = 10},
				new HuntRewardItem { Type = HuntRewardType.Potion, Chance = 10, Amount = 10},
			}
		},
		new HuntReward
		{
			Rewards = new List<HuntRewardItem>
			{
				new HuntRewardItem { Type = HuntRewardType.Essence, Chance = 10, Amount = 10},
				new HuntRewardItem { Type = HuntRewardType.Potion, Chance = 10, Amount = 10},
				new HuntRewardItem { Type = HuntRewardType.Pearl, Chance = 10, Amount = 10},
				new HuntRewardItem { Type = HuntRewardType.Part, Chance = 10, Amount = 10},
				new HuntRewardItem { Type = HuntRewardType.Gem, Chance = 10, Amount = 10},
			}
		},
	};
	/// <summary>
	/// A tier 1, level 1 fight uses these fixed stats instead of rolled ones.
	/// </summary>
	public List<EnemySettings> PremadeFights = new List<EnemySettings>
	{
		new EnemySettings
		{
			Level = 1,
			Tier = 1,
			EnergyMax = 50f,
			EnergyCurrent = 50f,
			FightSkillCurrent = 1f,
			FightSkillMax = 1f,
			Chance = 10f
		},
	};
	public List<EnemySpawn> Enemies = new List<EnemySpawn>
	{
		new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_gremlin", Uid = 0 },
		new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_monkey", Uid = 1 },
		new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_treant", Uid = 2 },
		new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_zombie", Uid = 3 },
		new EnemySpawn { MinLevel = 2, MaxLevel = int.MaxValue, Id = "hunt_clown", Uid = 4 },
		new EnemySpawn { MinLevel = 2, MaxLevel = int.MaxValue, Id = "hunt_imp", Uid = 5 },
		new EnemySpawn { MinLevel = 2, MaxLevel = int.MaxValue, Id = "hunt_wraith", Uid = 6 },
		new EnemySpawn { MinLevel = 3, MaxLevel = int.MaxValue, Id = "hunt_ktroll", Uid = 7 },
		new EnemySpawn { MinLevel = 3, MaxLevel = int.MaxValue, Id = "hunt_swampthing", Uid = 8 },
		new EnemySpawn { MinLevel = 4, MaxLevel = int.MaxValue, Id = "hunt_maneatingplant", Uid = 9 },
		new EnemySpawn { MinLevel = 4, MaxLevel = int.MaxValue, Id = "hunt_bee", Uid = 10 },
		new EnemySpawn { MinLevel = 5, MaxLevel = int.MaxValue, Id = "hunt_witch", Uid = 11 },
		new EnemySpawn { MinLevel = 5, MaxLevel = int.MaxValue, Id = "hunt_thunderbird", Uid = 12 },
		new EnemySpawn { MinLevel = 6, MaxLevel = int.MaxValue, Id = "hunt_kitten", Uid = 13 },
		new EnemySpawn { MinLevel = 7, MaxLevel = int.MaxValue, Id = "hunt_golem", Uid = 14 },
		new EnemySpawn { MinLevel = 14, MaxLevel = int.MaxValue, Id = "hunt_cerberus", Uid = 15 },
		new EnemySpawn { MinLevel = 14, MaxLevel = int.MaxValue, Id = "hunt_mothman", Uid = 16 },
		new EnemySpawn { MinLevel = 15, MaxLevel = int.MaxValue, Id = "hunt_grouch", Uid = 17 },
		new EnemySpawn { MinLevel = 15, MaxLevel = int.MaxValue, Id = "hunt_yeti", Uid = 18 },
		new EnemySpawn { MinLevel = 20, MaxLevel = int.MaxValue, Id = "hunt_krampus", Uid = 19 },
		new EnemySpawn { MinLevel = 20, MaxLevel = int.MaxValue, Id = "hunt_mammoth", Uid = 20 },
		new EnemySpawn { MinLevel = 25, MaxLevel = int.MaxValue, Id = "hunt_eye", Uid = 21 },
		new EnemySpawn { MinLevel = 25, MaxLevel = int.MaxValue, Id = "hunt_tiger", Uid = 22 },
		new EnemySpawn { MinLevel = 30, MaxLevel = int.MaxValue, Id = "hunt_goldhorn", Uid = 23 },
		new EnemySpawn { MinLevel = 30, MaxLevel = int.MaxValue, Id = "hunt_jackalope", Uid = 24 },
		new EnemySpawn { MinLevel = 40, MaxLevel = int.MaxValue, Id = "hunt_chupacabra", Uid = 25 },
		new EnemySpawn { MinLevel = 75, MaxLevel = int.MaxValue, Id = "hunt_dworm", Uid = 26 },
		new EnemySpawn { MinLevel = 80, MaxLevel = int.MaxValue, Id = "hunt_bigfoot", Uid = 27 },
		new EnemySpawn { MinLevel = 80, MaxLevel = int.MaxValue, Id = "hunt_loch", Uid = 28 },
		new EnemySpawn { MinLevel = 100, MaxLevel = int.MaxValue, Id = "hunt_jersey", Uid = 29 },
	};




	public EnemySpawn RandomEnemy(int level)
	{
		// MinLevel and MaxLevel are both inclusive.
		var get = Enemies.FindAll(x => x.MinLevel <= level && level <= x.MaxLevel);
		var totalChances = 0;

		get.ForEach(item =>
		{
			totalChances += item.Chance;
		});

		var min = 0f;
		var max = 0f;
		var roll = UnityEngine.Random.value;
		// With no eligible spawn, the first entry of the full list is returned. If every eligible
		// Chance is zero, the bands come out as NaN and no comparison holds, so that same entry is
		// returned.
		var chosen = Enemies[0];

		foreach (var item in get)
		{
			min = max;
			// Each spawn gets a slice of 0 to 1 sized by its share of the total. With chances 1
			// and 3, the slices are 0 to 0.25 and 0.25 to 1, so a roll of 0.3 picks the second.
			max = min + ((float)item.Chance / totalChances);
			if (min <= roll && roll <= max)
			{
				chosen = item;
				break;
			}
		}

		return chosen;
	}

	public EnemySettings Create(int tier, int level)
	{
		foreach(var v in PremadeFights)
		{
			if (v.Tier == tier && v.Level == level)
			{
				return v;
			}
		}
		var hotspotHealthRoll = UnityEngine.Random.Range(0f, 100f);
		var hotspotFightRoll = UnityEngine.Random.Range(0f, 100f);
		// For rolls 30 and 80: negative is 20 (the space above the higher roll), positive is 30
		// (the lower roll), and total is the spread, 50.
		var negative = 100 - Mathf.Max(hotspotHealthRoll, hotspotFightRoll);
		var positive = Mathf.Min(hotspotHealthRoll, hotspotFightRoll);
		var total = Mathf.Max(hotspotHealthRoll, hotspotFightRoll) - Mathf.Min(hotspotHealthRoll, hotspotFightRoll);

		var energyValue = CalculateEnergy(tier, level, total);
		var fightValue = CalculateFightSkill(tier, level, positive);
		var chance = CalculateChance(negative);

		return new EnemySettings
		{
			EnergyCurrent = energyValue,
			EnergyMax = energyValue,
			FightSkillCurrent = fightValue,
			FightSkillMax = fightValue,
			Chance = chance,
			Tier = tier,
			Level = level
		};
	}

	private float CalculateEnergy(int tier, int level, float roll)
	{
		// For tier 1, level 2 and roll 50 with the defaults: 100 + 2 × 1 × 1.5 × (40 + 50 × 2) =
		// 520.
		return Mathf.Round(hZero + level * tierCoef[tier - 1] * hSFactor * (hSteep + roll * hRoll));
	}
	private float CalculateFightSkill(int tier, int level, float roll)
	{
		// For tier 1, level 2 and roll 30 with the defaults: 15 + 2 × 1 × 0.01 × (9 + 27) = 15.72,
		// which rounds to 16.
		return Mathf.Round(fZero + level * tierCoef[tier - 1] * fSFactor * (fSteep + roll * fRoll));
	}
	private float CalculateChance(float chanceRoll)
	{
		for (var i = 0; i < chanceBorders.Count; i++)
		{
			if (i < chanceBorders.Count - 1)
			{
				if (chanceRoll >= chanceBorders[i] && chanceRoll < chanceBorders[i + 1])
				{
					// Band i maps linearly onto 10×(i+1) up to 10×(i+2). A roll of 20 falls in the
					// band from 10 to 27, so i is 3, giving 10 × (4 + 10/17) = 45.9, which rounds
					// to 46.
					return Mathf.Round(MIN_CHANCE * (i + 1 + ((chanceRoll - chanceBorders[i]) / (chanceBorders[i + 1] - chanceBorders[i]))));
				}
			}
			else
			{
				// The last index is reached only when no band matched, which means a roll of 90 or
				// more.
				return MAX_CHANCE;
			}
		}
		return DEFAULT_CHANCE;
	}
}
