/// <summary>
/// The strength of a hunt enemy for one tier and level (HuntSettings.Create): its energy and
/// fight skill, and its chance in percent.
/// </summary>
[System.Serializable]
public class EnemySettings
{
	public int Level;
	public int Tier;
	public float Chance;
	public float EnergyCurrent;
	public float EnergyMax;
	public float FightSkillCurrent;
	public float FightSkillMax;
}
