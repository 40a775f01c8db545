/*
 * Serializable reward entry pairing an Amount with a Chance.
 */
using System;

[Serializable]
public class DailyRewardItem
{
	public int Amount;

	public int Chance;
}
