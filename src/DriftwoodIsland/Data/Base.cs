using System;
using System.Collections.Generic;
using ProtoBuf;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Root of every cookbook object (locations, people, items, stories, wants, recipes, shop
	/// items). Stored once per save and referenced everywhere else (AsReferenceDefault).
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	[ProtoInclude(100, typeof(Location))]
	[ProtoInclude(101, typeof(Person))]
	[ProtoInclude(102, typeof(Item))]
	[ProtoInclude(103, typeof(Discover))]
	[ProtoInclude(104, typeof(Search))]
	[ProtoInclude(105, typeof(Story))]
	[ProtoInclude(106, typeof(Want))]
	[ProtoInclude(107, typeof(Recipe))]
	[ProtoInclude(108, typeof(ShopItem))]
	public class Base : ILockable
	{
		[ProtoMember(1)]
		public string Id { get; set; }

		/// <summary>
		/// The cookbook element name the object came from ("build", "explore", "person"...).
		/// </summary>
		[ProtoMember(2)]
		public string Group { get; set; }

		[ProtoMember(3)]
		public bool IsNew { get; set; }

		[ProtoMember(4)]
		public List<string> Memory { get; set; }

		/// <summary>
		/// Set for objects made at run time (friend explores, pearls, hunts...); null or empty for
		/// content objects.
		/// </summary>
		[ProtoMember(5)]
		public string Generated { get; set; }

		[ProtoMember(6)]
		public DateTime CreationTime { get; set; }

		[ProtoMember(7)]
		public DescriptionInfo DescriptionInfo { get; set; }

		[ProtoMember(8)]
		public IconInfo IconInfo { get; set; }

		[ProtoMember(9, AsReference = true)]
		public Amount Amount { get; set; }

		[ProtoMember(10, AsReference = true)]
		public Lock Lock { get; set; }

		[ProtoMember(11, AsReference = true)]
		public Duration Duration { get; set; }

		void ILockable.Lock()
		{
			LockExtension.Lock(this);
		}
	}
}
