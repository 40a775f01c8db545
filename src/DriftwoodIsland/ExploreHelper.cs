/*
 * Creates social explores tied to a friend connection and attaches nine wants to each one, built
 * from XML templates keyed by the explore's id. GenerateFriendExplore builds a new FriendExplore,
 * adds it to the collection, marks its memory with "v1" and then calls RegisterFriendExploreWants.
 * UpdateFriendExplore handles explores that are not FriendExplore instances: when their memory
 * lacks "v1" it removes the nine wants, relocks their nine keys and resets memory to just "v1",
 * then registers the wants again. The want ids and key ids used in the removal step and in the
 * templates must stay in step, since removal finds wants only by those ids.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public static class ExploreHelper
	{
		/// <summary>
		/// Registration at the end runs on every call, whatever the explore's type or memory, so
		/// the nine wants are created again each time this is called.
		/// </summary>
		public static void UpdateFriendExplore(Explore explore)
		{
			string exploreId = explore.Id;

			//Update friend explores, add key_fight_1 
			if (!(explore is FriendExplore))
			{
				// The "v1" marker gates a one-time step: an explore with null memory, or memory
				// without the marker, gets its wants removed and keys relocked, and afterwards
				// carries the marker so later calls skip this block.
				if (explore.Memory == null || !explore.Memory.Contains("v1"))
				{
					// Each lookup builds the same id that RegisterFriendExploreWants writes into
					// its template, e.g. explore id "x" gives "create_gift_one_x"; a want that is
					// not found is skipped.
					Want want = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_gift_one_{0}",exploreId));
					if (want != null)
						Collection.RemoveWant(want);

					Want want2 = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_gift_two_{0}",exploreId));
					if (want2 != null)
						Collection.RemoveWant(want2);

					Want want3 = DriftwoodIsland.Data.Collection.GetObject<Want> (string.Format("create_gift_three_{0}",exploreId));
					if (want3 != null)
						Collection.RemoveWant(want3);

					Want want4 = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_drone_{0}",exploreId));
					if (want4 != null)
						Collection.RemoveWant(want4);

					Want want5 = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_king_{0}",exploreId));
					if (want5 != null)
						Collection.RemoveWant(want5);

					Want want6 = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_queen_{0}",exploreId));
					if (want6 != null)
						Collection.RemoveWant(want6);

					Want want7 = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_fight_one_{0}",exploreId));
					if (want7 != null)
						Collection.RemoveWant(want7);

					Want want8 = DriftwoodIsland.Data.Collection.GetObject<Want>(string.Format("create_fight_two_{0}",exploreId));
					if (want8 != null)
						Collection.RemoveWant(want8);

					Want want9 = DriftwoodIsland.Data.Collection.GetObject<Want> (string.Format("create_fight_three_{0}",exploreId));
					if (want9 != null)
						Collection.RemoveWant(want9);


					// Key ids carry no explore id, so locking them here changes the key state seen
					// by every explore whose wants check these keys.
					Key key1 = Collection.GetObject<Key>("key_gift_1");
					key1.Lock();

					Key key2 = Collection.GetObject<Key>("key_gift_2");
					key2.Lock();

					Key key3 = Collection.GetObject<Key>("key_gift_3");
					key3.Lock();

					Key key4 = Collection.GetObject<Key>("key_drone");
					key4.Lock();

					Key key5 = Collection.GetObject<Key>("key_king");
					key5.Lock();

					Key key6 = Collection.GetObject<Key>("key_queen");
					key6.Lock();

					Key key7 = Collection.GetObject<Key>("key_fight_1");
					key7.Lock();

					Key key8 = Collection.GetObject<Key>("key_fight_2");
					key8.Lock();

					Key key9 = Collection.GetObject<Key> ("key_fight_3");
					key9.Lock();

					// Replacing the list drops every earlier memory entry, including keys recorded
					// by the wants' addMemory gains, not only an old marker.
					explore.Memory = new List<string>();
					explore.Memory.Add("v1");

				}
			}

			RegisterFriendExploreWants(explore);
			
		}

		/// <summary>
		/// string.Format replaces each {0} in a template with the explore id; the templates hold no
		/// other braces, and a literal brace added to one would have to be doubled for Format to
		/// accept it. All nine wants are parsed before any is added to the collection.
		/// </summary>
		public static void RegisterFriendExploreWants(Explore explore)
		{
			// One reader variable is reused, reassigned for each template.
			XmlReader reader;
			string exploreId = explore.Id;

			//friend explore
			string data =	@"<want id=""create_gift_one_{0}"">
					<trigger>
						<one id=""{0}""/>
					</trigger>
					<check>
						<locationProgress equal=""0.1"" more=""0.1"">
							<one id=""{0}""/>
						</locationProgress>
						<locked>
							<one id=""key_gift_1"" />
						</locked>
						<noMemory id=""{0}"" >
							<one id=""key_gift_1"" />	
							<one id=""key_gift_2"" />	
							<one id=""key_gift_3"" />				
						</noMemory>
					</check>
					<gain>
					<addMemory id=""{0}"">
						<one id=""key_gift_1""/>
					</addMemory>
					<story id=""story_friend_gift_1""/>
					</gain>
					</want>";
			 // First gift step: triggered by the explore, it checks location progress at 0.1,
			 // key_gift_1 still locked, and none of the three gift keys in the explore's memory;
			 // its gain records key_gift_1 in that memory and starts story_friend_gift_1.
			 reader = Collection.Factory.CreateXMLReader(string.Format(data,exploreId));
			Want want = Collection.Factory.CreateWant(reader);

			// The second and third gift steps repeat this shape, each also requiring the earlier
			// gift keys unlocked and its own key locked, so their checks follow the order 1, 2, 3
			// by key state.
			string data2 =	@"<want id=""create_gift_two_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>
							<locationProgress equal=""0.1"" more=""0.1"">
							<one id=""{0}""/>
							</locationProgress>
							<unlocked>
								<one id=""key_gift_1"" />
							</unlocked>
							<locked>
							<one id=""key_gift_2"" />
							</locked>
							<noMemory id=""{0}"" >
								<one id=""key_gift_1"" />	
								<one id=""key_gift_2"" />	
								<one id=""key_gift_3"" />				
							</noMemory>
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_gift_2""/>
						</addMemory>
						<story id=""story_friend_gift_2""/>
						</gain>
						</want>";
			reader = Collection.Factory.CreateXMLReader(string.Format(data2,exploreId));
			Want want2 = Collection.Factory.CreateWant (reader);
			
			string data3 =	@"<want id=""create_gift_three_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>
							<locationProgress equal=""0.1"" more=""0.1"">
							<one id=""{0}""/>
							</locationProgress>
							<unlocked>
								<one id=""key_gift_1"" />
								<one id=""key_gift_2"" />
							</unlocked>
							<locked>
							<one id=""key_gift_3"" />
							</locked>
							<noMemory id=""{0}"" >
								<one id=""key_gift_1"" />	
								<one id=""key_gift_2"" />	
								<one id=""key_gift_3"" />				
							</noMemory>
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_gift_3""/>
						</addMemory>
						<story id=""story_friend_gift_3""/>
						</gain>
						</want>";
			reader = Collection.Factory.CreateXMLReader(string.Format(data3,exploreId));
			Want want3 = Collection.Factory.CreateWant (reader);

			// The bee box steps (drone, king, queen) follow the same unlocked/locked ordering and
			// share a noMemory list of their three keys; drone and king check progress 0.3, while
			// queen checks 0.1.
			string data4 = @"<want id=""create_drone_{0}"">
					<trigger>
					<one id=""{0}""/>
					</trigger>
					<check>
					<locationProgress equal=""0.3"" more=""0.3"">
					<one id=""{0}""/>
					</locationProgress>
					<locked>
					<one id=""key_drone"" />
					</locked>
					<noMemory id=""{0}"" >
						<one id=""key_drone"" />	
						<one id=""key_king"" />
						<one id=""key_queen"" />			
					</noMemory>
					</check>
					<gain>
					<addMemory id=""{0}"">
						<one id=""key_drone""/>
					</addMemory>
					<story id=""story_bee_box_part_1""/>
					</gain>
					</want>";
			reader = Collection.Factory.CreateXMLReader(string.Format(data4,exploreId));
			Want want4 = Collection.Factory.CreateWant (reader);

			string data5 = @"<want id=""create_king_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>

						<locationProgress equal=""0.3"" more=""0.3"">
							<one id=""{0}""/>
						</locationProgress>
						<unlocked>
							<one id=""key_drone"" />	
						</unlocked>
						<locked>
							<one id=""key_king"" />
						</locked>

						<noMemory id=""{0}"" >
							<one id=""key_drone"" />	
							<one id=""key_king"" />
							<one id=""key_queen"" />		
						</noMemory>
					
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_king""/>
						</addMemory>
						<story id=""story_bee_box_part_2""/>
						</gain>
						</want>";

			reader = Collection.Factory.CreateXMLReader(string.Format(data5,exploreId));
			Want want5 = Collection.Factory.CreateWant (reader);

			string data6 = @"<want id=""create_queen_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>
						<locationProgress equal=""0.1"" more=""0.1"">
						<one id=""{0}""/>
						</locationProgress>
						<unlocked>
							<one id=""key_drone"" />	
							<one id=""key_king"" />
						</unlocked>
						<locked>
							<one id=""key_queen"" />
						</locked>
						<noMemory id=""{0}"" >
							<one id=""key_drone"" />	
							<one id=""key_king"" />
							<one id=""key_queen"" />		
						</noMemory>
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_queen""/>
						</addMemory>
						<story id=""story_bee_box_part_3""/>
						</gain>
						</want>";
			reader = Collection.Factory.CreateXMLReader(string.Format(data6,exploreId));
			Want want6 = Collection.Factory.CreateWant (reader);

			// The fight steps use progress 0.99 with key_fight_1 to key_fight_3, each later step
			// requiring the earlier fight keys unlocked and its own key locked.
			string data7 = @"<want id=""create_fight_one_{0}"">
							<trigger>
							<one id=""{0}""/>
							</trigger>
							<check>
							<locationProgress equal=""0.99"" more=""0.99"">
							<one id=""{0}""/>
							</locationProgress>
							<locked>
							<one id=""key_fight_1"" />
							</locked>
							<noMemory id=""{0}"" >
								<one id=""key_fight_1"" />	
								<one id=""key_fight_2"" />
								<one id=""key_fight_3"" />			
							</noMemory>
							</check>
							<gain>
							<addMemory id=""{0}"">
								<one id=""key_fight_1""/>
							</addMemory>
							<story id=""story_friend_fight_1""/>
							</gain>
							</want>
						";

			reader = Collection.Factory.CreateXMLReader(string.Format(data7,exploreId));
			Want want7 = Collection.Factory.CreateWant (reader);

			string data8 = @"<want id=""create_fight_two_{0}"">
								<trigger>
								<one id=""{0}""/>
								</trigger>
								<check>
								<locationProgress equal=""0.99"" more=""0.99"">
								<one id=""{0}""/>
								</locationProgress>
								<unlocked>
								<one id=""key_fight_1"" />
								</unlocked>
								<locked>
								<one id=""key_fight_2"" />
								</locked>
								<noMemory id=""{0}"" >
									<one id=""key_fight_1"" />	
									<one id=""key_fight_2"" />
									<one id=""key_fight_3"" />			
								</noMemory>
								</check>
								<gain>
								<addMemory id=""{0}"">
									<one id=""key_fight_2""/>
								</addMemory>
								<story id=""story_friend_fight_2""/>
								</gain>
								</want>";

			reader = Collection.Factory.CreateXMLReader(string.Format(data8,exploreId));
			Want want8 = Collection.Factory.CreateWant (reader);

			string data9 = @"<want id=""create_fight_three_{0}"">
								<trigger>
								<one id=""{0}""/>
								</trigger>
								<check>
								<locationProgress equal=""0.99"" more=""0.99"">
								<one id=""{0}""/>
								</locationProgress>
								<unlocked>
								<one id=""key_fight_1"" />
								<one id=""key_fight_2"" />
								</unlocked>
								<locked>
								<one id=""key_fight_3"" />
								</locked>
								<noMemory id=""{0}"" >
									<one id=""key_fight_1"" />	
									<one id=""key_fight_2"" />
									<one id=""key_fight_3"" />			
								</noMemory>
								</check>
								<gain>
								<addMemory id=""{0}"">
									<one id=""key_fight_3"" />
								</addMemory>
								<story id=""story_friend_fight_3""/>
								</gain>
								</want>";

			reader = Collection.Factory.CreateXMLReader(string.Format(data9,exploreId));
			Want want9 = Collection.Factory.CreateWant (reader);

			// Wants are added in the order gift one to three, king, drone, queen, then fight one
			// to three.
			Collection.AddWant (want);
			Collection.AddWant (want2);
			Collection.AddWant (want3);
			Collection.AddWant (want5);
			Collection.AddWant (want4);
			Collection.AddWant (want6);
			Collection.AddWant (want7);
			Collection.AddWant (want8);
			Collection.AddWant (want9);
		}

		/// <summary>
		/// Builds the explore's XML, creates it as a FriendExplore, tags it Generated "friend",
		/// unlocks it and adds it to the collection before giving it memory and wants.
		/// </summary>
		public static void GenerateFriendExplore(FriendConnection friendConnection)
		{

			string exploreId = GenerateId(friendConnection);

			// {0} becomes the generated id and {1} the localized string 156 used as title text;
			// discovery is set by a max amount of 300 and a duration of 50 minutes.
			string exploreXml = string.Format(@"
			<explore id=""{0}"">
				<iconInfo>
					<icon id=""explore_sea""/>
					<groupIcon id=""icons_explore_sys""/>
				</iconInfo>
				<descriptionInfo>
					<title i18n=""156"">{1}</title>
					<description></description>
				</descriptionInfo>
				<discover>
					<amount max=""300""/>
					<duration minutes=""50""/>
				</discover>
			</explore>"
				,exploreId 
				,Localization.Get(156)
			);

			XmlReader exploreReader = DriftwoodIsland.Data.Collection.Factory.CreateXMLReader(exploreXml);
			FriendExplore explore = Collection.Factory.CreateFriendExplore(exploreReader);
			explore.Generated = "friend";
			explore.Unlock();


			Collection.AddObject(explore);

			//v1 for update friend explores wants
			explore.Memory = new List<string>();
			// Because this object is a FriendExplore and its memory already holds "v1",
			// UpdateFriendExplore will not run its removal and relock step on it.
			explore.Memory.Add("v1");

			// Registration comes after the explore is in the collection, with its id fixed, so
			// every want's trigger and memory ids name it.
			RegisterFriendExploreWants(explore);

		}

		/// <summary>
		/// Puts the connection value, cast to int, before connectionId: connection 2 with
		/// connectionId 17 gives "explore_social_2_17". The id depends only on these two fields, so
		/// the same connection always maps to the same explore id.
		/// </summary>
		public static string GenerateId(FriendConnection friendConnection)
		{
			return string.Format ("explore_social_{1}_{0}", friendConnection.connectionId,(int)friendConnection.connection);
		}
	}
}
