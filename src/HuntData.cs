/*
 * Serializable state of one hunt: target enemy, completion flag, level and tier within their
 * limits, kill counts, and start, end and current times held as both DateTime and string fields.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class HuntData {
	public const float SKILL_FACTOR = .03f;

	public const int MIN_LEVEL = 1;
	public const int INIT_MAX_LEVEL = 60;
	public const int MIN_TIER = 1;
	public const int MAX_TIER = 3;

	public bool IsComplete = false;
	public EnemySpawn Enemy;

	public string _huntStart;
	public string _huntEnd;
	public string _huntCurrent;

	public DateTime HuntStart;
	public DateTime HuntEnd;
	public DateTime HuntCurrent;

	public int Level = MIN_LEVEL;
	public int Tier = MIN_TIER;
	public List<int> KillCount = new List<int>();
}
