namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The result of one round of a fight (Fight.Start, Fight.Attack): the skill totals the round
	/// was fought with, where the wheel stopped (roll, 0 to 1), who won the round and whether that
	/// decided the fight.
	/// </summary>
	public struct FightState
	{
		public float roll;
		public float enemySkill;
		public float peopleSkill;
		public bool attackEnemyWin;
		public bool attackPeopleWin;
		public bool fightEnemyWin;
		public bool fightPeopleWin;
	}
}
