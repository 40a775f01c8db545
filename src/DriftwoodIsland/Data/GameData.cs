using System;
using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// One save: the player's objects (by id and by group), stories, selections, want amounts,
	/// assignments, live events, achievements, garden saves and the world state, plus the
	/// cookbook version it was made with. A new game starts from the cookbook's Objects and
	/// Groups and is then deep-cloned (Factory.CreateGameData); SaveLoad stores it with
	/// protobuf-net. Wants, Triggers and Recipes only exist in old saves (Factory upgrades them
	/// into WantAmounts and clears them).
	/// </summary>
	[ProtoContract]
	public class GameData
	{
		[ProtoMember(1)]
		public WorldInfo World { get; set; }

		[ProtoMember(2)]
		public SettingsInfo Settings { get; set; }

		[ProtoMember(3)]
		public TutorialInfo Tutorial { get; set; }

		/// <summary>
		/// The garden level of old saves; Factory moves it into Garden and clears it.
		/// </summary>
		[ProtoMember(4)]
		public LegacyGardenInfo _LegacyGardenData { get; set; }

		[ProtoMember(5)]
		public Dictionary<string, Base> Objects { get; set; }

		[ProtoMember(6)]
		public Dictionary<string, List<Base>> Groups { get; set; }

		[ProtoMember(7)]
		public Dictionary<string, Story> Stories { get; set; }

		/// <summary>
		/// The selected object of each group (Collection.SetSelected/GetSelected).
		/// </summary>
		[ProtoMember(8)]
		public Dictionary<string, Base> Selected { get; set; }

		/// <summary>
		/// Current amount of each cookbook want, by want id.
		/// </summary>
		[ProtoMember(9)]
		public Dictionary<string, Amount> WantAmounts { get; set; }

		[ProtoMember(10, AsReference = true)]
		public List<Assignment> Assignments { get; set; }

		[ProtoMember(11)]
		public Dictionary<string, LiveEvent> LiveEvents { get; set; }

		[ProtoMember(12)]
		public List<AchievementInfo> Achievements { get; set; }

		/// <summary>
		/// Garden save (JSON) by garden id.
		/// </summary>
		[ProtoMember(13)]
		public Dictionary<string, string> Garden { get; set; }

		[ProtoMember(14)]
		public CookBookVersion CookBookVersion { get; set; }

		[ProtoMember(15)]
		public string UID { get; set; }

		/// <summary>
		/// Old saves: each want with the triggers it was listed under.
		/// </summary>
		[ProtoMember(16)]
		public Dictionary<Want, List<string>> Wants { get; set; }

		/// <summary>
		/// Old saves: each trigger with its wants.
		/// </summary>
		[ProtoMember(17)]
		public Dictionary<string, List<Want>> Triggers { get; set; }

		/// <summary>
		/// Old saves: the story recipes.
		/// </summary>
		[ProtoMember(18)]
		public Dictionary<string, Recipe> Recipes { get; set; }

		public GameData()
		{
			World = new WorldInfo();
			Settings = new SettingsInfo();
			Tutorial = new TutorialInfo();
			Objects = new Dictionary<string, Base>();
			Groups = new Dictionary<string, List<Base>>();
			Stories = new Dictionary<string, Story>();
			Selected = new Dictionary<string, Base>();
			WantAmounts = new Dictionary<string, Amount>();
			Assignments = new List<Assignment>();
			LiveEvents = new Dictionary<string, LiveEvent>();
			Achievements = new List<AchievementInfo>();
			Garden = new Dictionary<string, string>();
			CookBookVersion = new CookBookVersion();
		}

		/// <summary>
		/// The state of the island as a whole: which features are unlocked, the running effects
		/// (bottle, steam engine, rehab), the offline labor record and the clock.
		/// </summary>
		[ProtoContract]
		public class WorldInfo
		{
			[ProtoMember(1)]
			public bool UseSteamEngine { get; set; }

			[ProtoMember(2)]
			public bool UseBottle { get; set; }

			[ProtoMember(3)]
			public bool UseEssence { get; set; }

			[ProtoMember(4)]
			public bool UseHeal { get; set; }

			[ProtoMember(5)]
			public bool UsePearls { get; set; }

			[ProtoMember(6)]
			public bool UsePackage { get; set; }

			[ProtoMember(7)]
			public bool UseParts { get; set; }

			[ProtoMember(8)]
			public bool UseGarden { get; set; }

			[ProtoMember(9)]
			public bool UseHunt { get; set; }

			[ProtoMember(10)]
			public bool UseNewBuyerPack { get; set; }

			[ProtoMember(11)]
			public bool HasKongregateReward { get; set; }

			/// <summary>
			/// Number of pearl buildings generated so far (up to 100).
			/// </summary>
			[ProtoMember(12)]
			public int PearlLevel { get; set; }

			/// <summary>
			/// When the game was started (Hourglass.Start).
			/// </summary>
			[ProtoMember(13)]
			public DateTime GameStart { get; set; }

			/// <summary>
			/// The time skipped on top of the real clock (Hourglass.Offset).
			/// </summary>
			[ProtoMember(14)]
			public TimeSpan TimeOffset { get; set; }

			[ProtoMember(15)]
			public TimedEffect BottleEffect { get; set; }

			[ProtoMember(16)]
			public TimedEffect TimeMashineEffect { get; set; }

			[ProtoMember(17)]
			public RehabEffectInfo RehabEffect { get; set; }

			[ProtoMember(18)]
			public LaborTracking LaborTracking { get; set; }

			/// <summary>
			/// Map and camp layouts of old saves; the layouts now come from the cookbook, so
			/// Factory clears these.
			/// </summary>
			[ProtoMember(19)]
			public Map Map { get; set; }

			[ProtoMember(20)]
			public Camp Camp { get; set; }

			public WorldInfo()
			{
				GameStart = DateTime.UtcNow;
				RehabEffect = new RehabEffectInfo();
			}
		}

		/// <summary>
		/// How long a rehab takes: every death raises the world-wide DeathCounter, and a rehab
		/// lasts Duration times that count (Commands.Rehabilitate caps it at 8 hours).
		/// </summary>
		[ProtoContract]
		public class RehabEffectInfo
		{
			[ProtoMember(1)]
			public int DeathCounter { get; set; }

			[ProtoMember(2)]
			public Duration Duration { get; set; }

			public RehabEffectInfo()
			{
				Duration = new Duration();
				Duration.Hours = 1;
			}
		}

		/// <summary>
		/// Free-form values that features keep in the save under their own keys (reward,
		/// hunt and value pack state as JSON strings, counters and flags as ints).
		/// </summary>
		[ProtoContract]
		public class SettingsInfo
		{
			[ProtoMember(1)]
			public Dictionary<string, string> Strings { get; set; }

			[ProtoMember(2)]
			public Dictionary<string, int> Ints { get; set; }

			public SettingsInfo()
			{
				Strings = new Dictionary<string, string>();
				Ints = new Dictionary<string, int>();
			}
		}

		/// <summary>
		/// Whether the tutorial runs and the step it is at.
		/// </summary>
		[ProtoContract]
		public class TutorialInfo
		{
			[ProtoMember(1)]
			public bool Enabled { get; set; }

			[ProtoMember(2)]
			public int Index { get; set; }
		}

		[ProtoContract]
		public class LegacyGardenInfo
		{
			[ProtoMember(1)]
			public int LevelId { get; set; }
		}
	}
}
