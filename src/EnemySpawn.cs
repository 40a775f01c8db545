/// <summary>
/// An enemy that the hunt can pick (HuntSettings.Enemies): the person id, its index in the kill
/// counts (Uid), the hunt levels it appears at and its weight among them.
/// </summary>
[System.Serializable]
public class EnemySpawn
{
	public string Id;
	public int Uid;
	public int MinLevel;
	public int MaxLevel;
	public int Chance;
}
