using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The content parsed from the cookbook XML by Factory: every object by id and by group, the
	/// wants with their trigger index, the shop items, the story recipes, the map and camp
	/// layouts and the raw init block that starts a new game. Saved as cookbook.pb; an addendum
	/// (A/B test) is a CookBook too.
	/// </summary>
	[ProtoContract]
	public class CookBook
	{
		[ProtoMember(1)]
		public Dictionary<string, Base> Objects { get; set; }

		[ProtoMember(2)]
		public Dictionary<string, List<Base>> Groups { get; set; }

		/// <summary>
		/// Wants by want id (Collection.AddWant picks the first free id).
		/// </summary>
		[ProtoMember(3)]
		public Dictionary<int, Want> Wants { get; set; }

		/// <summary>
		/// Trigger name to the ids of the wants it triggers.
		/// </summary>
		[ProtoMember(4)]
		public Dictionary<string, List<int>> Triggers { get; set; }

		/// <summary>
		/// Want id to the trigger names it is listed under.
		/// </summary>
		[ProtoMember(5)]
		public Dictionary<int, List<string>> ReverseTriggers { get; set; }

		[ProtoMember(6)]
		public Dictionary<string, ShopItem> ShopItems { get; set; }

		/// <summary>
		/// Story recipes by story id.
		/// </summary>
		[ProtoMember(7)]
		public Dictionary<string, Recipe> Recipes { get; set; }

		[ProtoMember(8)]
		public Map Map { get; set; }

		[ProtoMember(9)]
		public Camp Camp { get; set; }

		[ProtoMember(10)]
		public int Version { get; set; }

		[ProtoMember(11)]
		public int Revision { get; set; }

		[ProtoMember(12)]
		public string Tag { get; set; }

		[ProtoMember(13)]
		public VersionOverride VersionOverride { get; set; }

		/// <summary>
		/// The cookbook's init element as raw XML; Gain parses it when a new game is created.
		/// </summary>
		[ProtoMember(14)]
		public string Init { get; set; }

		/// <summary>
		/// Trigger name to the ids of the wants completed under it. Kept by Collection (it is
		/// cleared whenever the cookbook is replaced), so it is not saved with the cookbook.
		/// </summary>
		public Dictionary<string, List<int>> CompletedTriggers
		{
			get { return Collection.Instance.CompletedTriggers; }
		}

		public CookBook()
		{
			Objects = new Dictionary<string, Base>();
			Groups = new Dictionary<string, List<Base>>();
			Wants = new Dictionary<int, Want>();
			Triggers = new Dictionary<string, List<int>>();
			ReverseTriggers = new Dictionary<int, List<string>>();
			ShopItems = new Dictionary<string, ShopItem>();
			Recipes = new Dictionary<string, Recipe>();
			Map = new Map();
			Camp = new Camp();
		}
	}
}
