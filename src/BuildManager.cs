/*
 * Caches the build definitions from game data and derives each tier's highest level, which
 * GetMaxLevel reports. Load does nothing until game data is loaded. The Models getter reloads on
 * every access and returns a copy of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;

public class BuildManager : MonoBehaviour
{
	public static BuildManager instance;
	
	private List<Build> models = new List<Build>();
	
	private Dictionary<BuildTab, List<BuildCategory>> tabOrder = new Dictionary<BuildTab, List<BuildCategory>>();
	
	/// <summary>
	/// Highest Tier.Level seen for each tier Id. Load only raises these entries and never clears
	/// them.
	/// </summary>
	private Dictionary<string, int> tierLevels = new Dictionary<string, int>();
	
	public List<Build> Models {
		get {
			Load();
			return models.ToList();
		}
	}
	
	public enum BuildTab
	{
		Buildings, Tools, Hunt
	}

	/// <summary>
	/// Builds generated as "pearl" cap at 100. Otherwise the cap is the tier's highest level, or 1
	/// for a tier Load has not seen.
	/// </summary>
	public int GetMaxLevel(Build build)
	{
		var maxLevel = 1;

		if (!string.IsNullOrEmpty(build.Generated) && build.Generated == "pearl") {
			maxLevel = 100;
			return maxLevel;
		}

		if (!tierLevels.TryGetValue(build.Tier.Id, out maxLevel)) {
			maxLevel = 1;
		}
		return maxLevel;
	}

	void Awake ()
	{
		instance = this;
		tabOrder.Add(BuildTab.Buildings, new List<BuildCategory>() { BuildCategory.Structure, BuildCategory.Default, BuildCategory.Warehouse, BuildCategory.Storage});
		tabOrder.Add(BuildTab.Tools, new List<BuildCategory>() { BuildCategory.Lab, BuildCategory.Tool, BuildCategory.Crane, BuildCategory.Labor, BuildCategory.Tempeh, BuildCategory.Roast});
		tabOrder.Add(BuildTab.Hunt, new List<BuildCategory>() { BuildCategory.Trap, BuildCategory.Hunt, BuildCategory.Environment});
	}

	public void Load()
	{
		if (!Collection.IsGameDataLoaded)
			return;
		var data = Collection.GetGroup<Build>("build");
		
		models = data;
		
		// Example: two builds sharing a tier Id at levels 2 and 5 store 5.
		foreach (var it in models) {
			var level = 0;
			if (!tierLevels.TryGetValue(it.Tier.Id, out level)) {
				level = it.Tier.Level;
				tierLevels.Add(it.Tier.Id, level);
			}
			if (level < it.Tier.Level) {
				level = it.Tier.Level;
				tierLevels[it.Tier.Id] = level;
			}
		}
	}
}
