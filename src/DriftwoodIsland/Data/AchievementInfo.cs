using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Saved progress of one achievement tier (GameData.Achievements).
	/// </summary>
	[ProtoContract]
	public class AchievementInfo
	{
		[ProtoMember(1)]
		public string Id { get; set; }

		[ProtoMember(2)]
		public float Counter { get; set; }

		[ProtoMember(3)]
		public bool RewardClaimed { get; set; }
	}
}
