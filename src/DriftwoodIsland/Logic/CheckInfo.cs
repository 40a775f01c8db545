/*
 * Evaluates the check block of an event's XML and reports whether the event may fire, plus a
 * progress threshold. Parse walks each child element of check, passes that child's outer XML to a
 * matching private check method, and ANDs each result into CheckInfo.canTrigger, so one failing
 * condition blocks the event. Most checks find their targets with Filter.Parse against
 * Commands.Origin, so that origin has to be set before Parse runs. Numeric comparisons go through
 * CheckLME, which reads less/more/equal attributes into a RangeCheck, and most location conditions
 * also overwrite progress.
 */
#pragma warning disable 0219	// Unused variable
#pragma warning disable 1591

#region Using Directives

using UnityEngine;

using System;
using System.Collections.Generic;
using System.Xml;

using DriftwoodIsland.Data;

#endregion

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Result of Parse. canTrigger starts true and is ANDed with every condition. progress starts
	/// at 1; locationProgress replaces it with its lower bound and other location conditions reset
	/// it to 1, and the last such condition read wins.
	/// </summary>
	public struct CheckInfo
	{
		public bool canTrigger;  // example - the event can only be triggered if a certain length of time has elapsed
		public float progress;   // example - THIs is the percentage at which to trigger an event

		#region Public Methods

		public override string ToString() {
			string output = string.Format("[CheckInfo]", "");

			output += string.Format("canTrigger: {0}\n", canTrigger);
			output += string.Format("progress: {0}\n", progress);

			return output;
		}

		#endregion

	}

	/// <summary>
	/// Outcome of CheckLME: check is the pass flag and less/more/equal hold the bounds parsed from
	/// the element. A default-constructed RangeCheck has check false.
	/// </summary>
	public struct RangeCheck
	{
		public bool check;

		public float target;
		public float less;
		public float more;
		public float equal;

		#region Public Methods

		public override string ToString() {
			string output = string.Format("[RangeCheck]\n", "");

			output += string.Format("check: {0}\n", check);
			output += string.Format("target: {0}\n", target);
			output += string.Format("less: {0}\n", less);
			output += string.Format("more: {0}\n", more);
			output += string.Format("equal: {0}\n", equal);

			return output;
		}

		#endregion

	}


	/// <summary>
	/// Static class that handles parsing the condition portion of an event
	/// </summary>
	public static class Check
	{

		#region Public Methods

		/// <summary>
		/// Parses the specified xml record
		/// </summary>
		/// <param name="xml">Xml.</param>
		/// <returns>true/false plus progress</returns>
		public static CheckInfo Parse(string xml)
		{
			// Builds a reader over the string and hands it to the XmlReader overload, which closes
			// it when done.
			return Check.Parse(Collection.Factory.CreateXMLReader(xml));
		}

		public static CheckInfo Parse(XmlReader reader)
		{
			CheckInfo info = new CheckInfo();
			// These defaults stand when there is no check element or it is empty, so such an event
			// can trigger at full progress.
			info.canTrigger = true;
			info.progress = 1f;

			while(reader.Read())
			{
				// Matches only the opening tag; the closing tag is an EndElement node, so the
				// NodeType test skips it.
				if(reader.NodeType == XmlNodeType.Element && reader.Name == "check")
				{
					//event can be triggered
					if(reader.IsEmptyElement) continue;
					reader.Read();		// move past the <check> tag
					// Each ReadOuterXml below consumes a whole child and leaves the reader on the
					// following node, so this loop stops when it reaches the closing check tag.
					// The switch has no default, so unknown child names are consumed and ignored.
					while(reader.Name != "check")
					{
						string name = reader.Name;
						string element = reader.ReadOuterXml();
						// Cases written as canTrigger && Check.X short-circuit, so once canTrigger
						// is false those methods are not called at all. chance, locationProgress,
						// numOfUse and loggedOut compute their value first and so always run.
						switch(name)
						{
						case "sealed":
							//SEALED
							info.canTrigger = info.canTrigger && Check.CheckSealed( element );
							break;
						case "unsealed":
							//UNSEALED
							info.canTrigger = info.canTrigger && Check.CheckUnsealed( element );
							break;
						case "itemAmount":
							//AMOUNTS OF ITEMS
							info.canTrigger = info.canTrigger && Check.CheckItemAmount( element );
							break;

						case "chance":
							// A fresh random roll is taken every time Parse runs, so the same
							// event can pass on one evaluation and fail on the next.
							RangeCheck chance = Check.CheckChance(element);
							info.canTrigger = info.canTrigger && chance.check;
							break;
						case "unlocked":
							info.canTrigger = info.canTrigger && Check.CheckUnlocked( element );
							break;
						case "locked":
							info.canTrigger = info.canTrigger && Check.CheckLocked( element );
							break;
						case "locationProgress":
							// If no Location is filtered, the default range gives check false and
							// more 0. Example: more="0.5" with a place whose Amount.Progress() is
							// 0.6 gives check true and progress 0.5.
							RangeCheck check = Check.CheckLocationProgress( element );
							info.canTrigger = info.canTrigger && check.check;
							info.progress = check.more;	// progress is >= than this value
							break;
						// locationExplored and locationBuilt both use CheckLocationFull, and
						// locationForaged and locationConsumed both use CheckLocationEmpty. Which
						// objects count is decided by type tests inside those methods, not by the
						// tag name.
						case "locationExplored":
							info.canTrigger = info.canTrigger && Check.CheckLocationFull( element );
							info.progress = 1f;
							break;
						case "locationForaged":
							info.canTrigger = info.canTrigger && Check.CheckLocationEmpty( element );
							info.progress = 1f;
							break;
						case "locationBuilt":
							info.canTrigger = info.canTrigger && Check.CheckLocationFull( element );
							info.progress =1f;
							break;
						case "locationConsumed":
							info.canTrigger = info.canTrigger && Check.CheckLocationEmpty( element );
							info.progress = 1f;
							break;
						case "locationBusy":
							info.canTrigger = info.canTrigger && Check.CheckLocationBusy( element );
							break;
						case "locationComplete":
							info.canTrigger = info.canTrigger && Check.CheckLocationComplete( element );
							info.progress = 1f;
							break;
						case "personEnergy":
							info.canTrigger = info.canTrigger && Check.CheckPersonEnergy( element );
							break;
						case "personDead":
							info.canTrigger = info.canTrigger && Check.CheckPersonDead( element );
							break;
						case "personAlive":
							info.canTrigger = info.canTrigger && Check.CheckPersonAlive( element );
							break;
						case "personTogether":
							info.canTrigger = info.canTrigger && Check.CheckPersonTogether( element );
							break;
						case "personApart":
							info.canTrigger = info.canTrigger && Check.CheckPersonApart( element );
							break;
						case "personExplored":
							info.canTrigger = info.canTrigger && Check.CheckPersonExplored( element );
							break;
						case "personForaged":
							info.canTrigger = info.canTrigger && Check.CheckPersonForaged( element );
							break;
						case "personBuilt":
							info.canTrigger = info.canTrigger && Check.CheckPersonBuilt( element );
							break;
						case "personConsumed":
							info.canTrigger = info.canTrigger && Check.CheckPersonConsumed( element );
							break;
						case "numOfUse":
							RangeCheck numOfUse = Check.CheckNumOfUse( element );
							info.canTrigger = info.canTrigger && numOfUse.check;
							break;
						case "older":
							info.canTrigger = info.canTrigger && Check.CheckOlder(element);
							break;
						case "younger":
							info.canTrigger = info.canTrigger && Check.CheckYounger(element);
							break;
						case "loggedIn":
							info.canTrigger = info.canTrigger && Check.CheckSocial(element);
                            break;
						case "loggedOut":
							// Inverts CheckSocial, so a loggedOut element without a service
							// attribute fails, because CheckSocial returns true in that case.
							bool loggedOut = !Check.CheckSocial(element);
							info.canTrigger = info.canTrigger && loggedOut;
                            break;
						case "hasMemory":
							info.canTrigger = info.canTrigger && Check.CheckHasMemory(element);
							break;
						case "noMemory":
							info.canTrigger = info.canTrigger && Check.CheckNoMemory(element);
							break;
						}
					}
				}
			}
			// Closes the reader, including one the caller passed in, so the caller cannot read
			// from it after Parse.
			reader.Close();

			return info;
		}
		#endregion
		
		#region Private Methods
		/// <summary>
		/// Reads the id with CreateId, then requires every filtered object to hold that id in
		/// Memory. An object with null Memory fails the check, and an empty filter result passes.
		/// </summary>
		static bool CheckHasMemory(string xml) {
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();
			string id = Collection.Factory.CreateId(reader);
			
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < filteredItems.Count; i++) {
				if (filteredItems[i].Memory == null) {
					return false;
				}
				
				if (!filteredItems[i].Memory.Contains(id)) {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Passes unless some filtered object's Memory contains the id. Null Memory counts as not
		/// containing it, and an empty result passes.
		/// </summary>
		static bool CheckNoMemory(string xml) {
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();
			string id = Collection.Factory.CreateId(reader);
			
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < filteredItems.Count; i++) {
				if (filteredItems[i].Memory == null) {
					continue;
				}
				
				if (filteredItems[i].Memory.Contains(id)) {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns true when there is no service attribute and IsLoggedIn for the two services
		/// handled here. Any other service value returns false, because hasConnection was seeded
		/// from service == null.
		/// </summary>
		static bool CheckSocial(string xml) {
			bool hasConnection = false;
			
			XmlNode node = Collection.Factory.CreateXmlDocument(xml);
			node = node.FirstChild;
			string service = (node.Attributes["service"] != null) ? node.Attributes["service"].Value : null;
			
			hasConnection = service == null;
			
			switch(service) {
			case "facebook":
				hasConnection = SocialManager.GetConnection<FacebookConnection>().IsLoggedIn;
				break;
			case "kongregate":
				hasConnection = SocialManager.GetConnection<KongregateConnection>().IsLoggedIn;
				break;
			}
			
			return hasConnection;
		}
		#region OLDER/YOUNGER

		/// <summary>
		/// Passes only if no filtered object is old enough for the element's duration. Countdown()
		/// is called again for each object, and an empty result passes.
		/// </summary>
		static bool CheckYounger(string xml) {
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			Duration duration = Collection.Factory.CreateDuration(reader);
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < filteredItems.Count; i++) {
				if (filteredItems[i].IsOldEnough(duration.Countdown())) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Every filtered object must be old enough. On an empty result both this and CheckYounger
		/// pass.
		/// </summary>
		static bool CheckOlder(string xml) {
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			Duration duration = Collection.Factory.CreateDuration(reader);
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			for (int i = 0; i < filteredItems.Count; i++) {
				if (!filteredItems[i].IsOldEnough(duration.Countdown())) {
					return false;
				}
			}
			return true;
		}
		#endregion

		#region AMOUNT

		/// <summary>
		/// Sums Amount.Sequence of filtered Locations and Items and Energy.Sequence of Persons,
		/// skips other types, and compares the total through CheckLME. Example: two items with
		/// Sequence 2 and 3 total 5, so less="4" fails and more="5" passes. An empty result totals
		/// 0.
		/// </summary>
		static RangeCheck CheckNumOfUse(string xml)
		{
			//this ONLY works if it has values
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);

			float totalUses = 0;

			for (int index = 0; index < filteredItems.Count; index++) {
				if(filteredItems[index] is Location)
				{
					Location place = filteredItems[index] as Location;
					totalUses += place.Amount.Sequence;
				}
				else if(filteredItems[index] is Item)
				{
					Item item = filteredItems[index] as Item;
					totalUses += item.Amount.Sequence;
				}
				else if(filteredItems[index] is Person)
				{
					//if a person has numOfUses, they're dead!!
					Person npc = filteredItems[index] as Person;
					totalUses += npc.Energy.Sequence;
				}
			}
			return Check.CheckLME(totalUses, xml);
		}

		/// <summary>
		/// Looks up the item named by the item attribute and passes when its Amount.Current is at
		/// least the max attribute; for example, max="3" passes at 3. A missing or non-numeric max
		/// fails.
		/// </summary>
		static bool CheckItemAmount(string xml)
		{
			//goes right to the item and checks the count
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();

			string id = string.Empty;
			float amount = -1;

			id = reader.GetAttribute("item");

			if(!float.TryParse(reader.GetAttribute("max"), out amount))
				return false;

			Item item = Collection.GetObject<Item>( id );

			return (item.Amount.Current >= amount);
		}

		#endregion AMOUNT

		#region PROGRESS

		static RangeCheck CheckChance(string xml)
		{
			// Unity's Random.value lies in [0,1], so less="0.25" passes on roughly a quarter of
			// evaluations.
			float chance = UnityEngine.Random.value;
			RangeCheck range = CheckLME(chance, xml);
			return range;
		}

		static RangeCheck CheckLME(float target, string xml)
		{

            // Read positions the new reader on the element so CheckLME can read its attributes;
            // the reader is closed afterwards.
            XmlReader reader = Collection.Factory.CreateXMLReader(xml);

            reader.Read();

            RangeCheck range = CheckLME(target, reader);

            reader.Close();

            return range;
        }

		/// <summary>
		/// Starts from a passing range and ANDs in each bound found on the current node. less is an
		/// inclusive upper limit (target &lt;= less) and more an inclusive lower limit (target
		/// &gt;= more). Example: target 0.3 with less="0.5" and more="0.2" passes, while more="0.4"
		/// fails. A node with no bounds passes.
		/// </summary>
		static RangeCheck CheckLME(float target, XmlReader reader)
		{
			RangeCheck range = new RangeCheck();
			range.check = true;		// can pass

			range.less = -1;
			range.more = -1;
			range.equal = -1;

			
			float less = -1;
            float more = -1;
			float equal = -1;

			// float.TryParse writes 0 to its out value when it fails, including on a null
			// attribute, so the -1 starting values do not survive. An absent bound comes back as 0
			// in the returned range.
			bool hasLess = float.TryParse(reader.GetAttribute("less"), out less);
			if(hasLess)
			{
				range.check &= (less >= target);
			}
			
			bool hasMore = float.TryParse(reader.GetAttribute("more"), out more);
			if(hasMore)
			{
				range.check &= (more <= target);
			}

            //less/more are exclusive conditions (equal is ignored when either is given)
            if (float.TryParse(reader.GetAttribute("equal"), out equal) && !hasLess && !hasMore)
            {
				// Mathf.Approximately allows a tiny float tolerance, so equal="1" matches a target
				// that is 1 up to rounding.
				range.check &= Mathf.Approximately(equal, target);
			}

			range.less = less;
			range.more = more;
			range.equal = equal;

			return range;
		}

		#endregion PROGRESS

		#region LOCK/SEAL

		/// <summary>
		/// Determines from this xml whether the item(s) inside of it are unlocked
		/// </summary>
		/// <returns><c>true</c> if all objects are NOT locked, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static bool CheckUnlocked(string xml)
		{
			// Returns false at the first locked object; an empty filter result passes.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);

			for (int index = 0; index < filteredItems.Count; index++) {
				if(filteredItems[index].IsLocked())
					return false;
			}
			return true;
		}

		static bool CheckUnsealed(string xml)
		{
			// Passes only when no filtered object is sealed.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);

			for (int index = 0; index < filteredItems.Count; index++) {
				if(filteredItems[index].IsSealed())
					return false;
			}
			return true;
		}

		static bool CheckLocked(string xml)
		{
			// Every filtered object must be locked. On an empty result both this and CheckUnlocked
			// pass.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				if(!filteredItems[index].IsLocked())
					return false;
			}
			return true;
		}

		static bool CheckSealed(string xml)
		{
			// Every filtered object must be sealed. As with CheckUnsealed, an empty result passes.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				if(!filteredItems[index].IsSealed())
					return false;
			}
			return true;
		}

		#endregion LOCK/SEAL

		#region LOCATION

		/// <summary>
		/// Checks the state of the locations progress
		/// </summary>
		/// <returns><c>true</c>, if location progress met, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static RangeCheck CheckLocationProgress(string xml)
		{
			// The default range has check false, so the result fails when no Location is filtered.
			// Otherwise each Location's Amount.Progress() is run through CheckLME, the loop stops
			// at the first failure, and the range of the last Location tested is returned.
			RangeCheck range = new RangeCheck();

			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();

			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {				
				if(filteredItems[index] is Location) {
					Location place = filteredItems[index] as Location;
					
					float p = place.Amount.Progress();

					range = Check.CheckLME(p, xml);

					if(!range.check) break;
				}
			}

			return range;
		}

		/// <summary>
		/// Checks if a location is full
		/// </summary>
		/// <returns><c>true</c>, if location full was checked, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static bool CheckLocationComplete(string xml)
		{						
			// Every filtered Location must report Amount.IsFull(). Other types are ignored, and an
			// empty result passes.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);


			for (int index = 0; index < filteredItems.Count; index++) {
				
				if(filteredItems[index] is Location) {
					Location place = filteredItems[index] as Location;
					
					if(!place.Amount.IsFull())
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Checks if a location is full
		/// </summary>
		/// <returns><c>true</c>, if location full was checked, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static bool CheckLocationFull(string xml)
		{						
			// Only Explore and Build objects are tested, and each must report a full Amount.
			// Others are skipped.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				
				if(filteredItems[index] is Explore || filteredItems[index] is Build) {
					Location place = filteredItems[index] as Location;
					
					if(!place.Amount.IsFull())
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Checks if a location is empty
		/// </summary>
		/// <returns><c>true</c>, if location empty was checked, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static bool CheckLocationEmpty(string xml)
		{				
			// Only Forage and Consume objects are tested, and each must report Amount.IsFull().
			// Others are skipped, and an empty result passes.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				
				if(filteredItems[index] is Forage || filteredItems[index] is Consume) {
					Location place = filteredItems[index] as Location;
					
					if(!place.Amount.IsFull())
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Checks if a location is currently occupied
		/// </summary>
		/// <returns><c>true</c>, if location busy was checked, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static bool CheckLocationBusy(string xml)
		{
			// Every filtered Location must be occupied; other types are skipped.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				
				if(filteredItems[index] is Location) {
					Location place = filteredItems[index] as Location;
					
					if(!place.IsOccupied())
					{
						return false;
					}
				}
			}
			return true;
		}

		#endregion LOCATION

		#region PERSON

		/// <summary>
		/// Check if the max energy is the same as the people's max energy
		/// </summary>
		/// <returns><c>true</c>, if person energy max was checked, <c>false</c> otherwise.</returns>
		/// <param name="xml">Xml.</param>
		static bool CheckPersonEnergy(string xml)
		{
			// The max or current attribute only chooses which stat is compared: Energy.Max when
			// max parses, otherwise Energy.Current when current parses. The comparison itself uses
			// the element's less/more/equal bounds through CheckLME, which reparses the xml for
			// each person. With neither attribute present, the check passes.
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();
			
			//we can check MAX
			float max = 0;
			float current = 0;

			if(float.TryParse(reader.GetAttribute("max"), out max))
			{
				for (int index = 0; index < filteredItems.Count; index++) {
					
					if(filteredItems[index] is Person) {
						Person npc = filteredItems[index] as Person;
						
						if(!Check.CheckLME(npc.Energy.Max, xml).check)
						{
							// if the check fails, we don't want this
							return false;
						}
					}
				}
			}
			// CURRENT ENERGY check
			else if(float.TryParse(reader.GetAttribute("current"), out current))
			{
				for (int index = 0; index < filteredItems.Count; index++) {
					
					if(filteredItems[index] is Person) {
						Person npc = filteredItems[index] as Person;
						
						if(!Check.CheckLME(npc.Energy.Current, xml).check)
						{
							// if the check fails, we don't want this
							return false;
						}
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Every filtered Person must be dead. Non-persons are skipped, and an empty result passes.
		/// </summary>
		static bool CheckPersonDead(string xml)
		{
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				
				if(filteredItems[index] is Person) {
					Person npc = filteredItems[index] as Person;
					
					if(!npc.IsDead())		
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Fails as soon as any filtered Person is dead.
		/// </summary>
		static bool CheckPersonAlive(string xml)
		{
			List<Base> filteredItems = Filter.Parse(xml, Commands.Origin);
			
			for (int index = 0; index < filteredItems.Count; index++) {
				
				if(filteredItems[index] is Person) {
					Person npc = filteredItems[index] as Person;
					
					if(npc.IsDead())		
					{
						return false;
					}
				}
			}
			return true;
		}

		static bool CheckPersonTogether(string xml) {
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();			

			Base origin = Commands.Origin;

			//num of those together, and 
			string num = reader.GetAttribute("num");
			string option = reader.GetAttribute("option");

			List<Base> filteredItems = Filter.Parse(xml, origin);
			bool together = true;

			
			// A null or empty result fails here, before option is applied, so option="not" cannot
			// turn it into a pass.
			if(filteredItems == null || filteredItems.Count == 0)		{return false;}
			
			if(origin is Location) {

				Location place = origin as Location;
				
				if(!string.IsNullOrEmpty(num))
				{
					// num must be an integer, or int.Parse throws. It is compared with the whole
					// head count assigned to the place, not with the number of filtered people.
					int numPeople = int.Parse(num);
					Log.log(Game.Instance, numPeople == place.Assignment.People.Count);
					together &= numPeople == place.Assignment.People.Count;
				}
				
				for (int index = 0; index < filteredItems.Count; index++) {
					
					if(filteredItems[index] is Person) {
						Person npc = filteredItems[index] as Person;
						if(npc == null) continue;
						
						// Membership is tested only while the place is busy working. Otherwise
						// people are not checked, and only the num test can fail.
						if(place.IsBusyWorking())
						{
							bool present = place.Assignment.People.Contains(npc);
							together &= present;
						}
					}
					if(!together) break;	// no point going through others to check if one is false						
				}
			}


			else if(origin is Story) {
				Story story = origin as Story;

				if(!string.IsNullOrEmpty(num))
				{
					// As in the Location branch, num is compared with the story's full People
					// count.
					int numPeople = int.Parse(num);
					Log.log(Game.Instance, numPeople == story.People.Count);
					together &= numPeople == story.People.Count;
				}
				
				for (int index = 0; index < filteredItems.Count; index++) {
					
					if(filteredItems[index] is Person) {
						Person npc = filteredItems[index] as Person;
						if(npc == null) continue;
						
						together &= story.People.Contains(npc);
					}
					if(!together) 
						break;	// no point going through others to check if one is false						
				}
			}

			// option "not" inverts the result, and any other non-empty value leaves it unchanged.
			// An origin that is neither a Location nor a Story leaves together true.
			if(string.IsNullOrEmpty(option))
				return together;

			return (option == "not") ? !together : together;
		}

		static bool CheckPersonApart(string xml)
		{
			XmlReader reader = Collection.Factory.CreateXMLReader(xml);
			reader.Read();			
			
			Base origin = Commands.Origin;

			List<Base> filteredItems = Filter.Parse(xml, origin);
			bool apart = true;

			// A null or empty result passes. Each Person must be absent from the Location's
			// assignment or from the Story's people; the first one present returns false, and any
			// other origin type passes.
			if(filteredItems == null || filteredItems.Count == 0)		{return true;}
			
			if(origin is Location)
			{
				Location place = origin as Location;
								
				for (int index = 0; index < filteredItems.Count; index++)
				{
					if(filteredItems[index] is Person)
					{
						Person npc = filteredItems[index] as Person;
						
						bool present = !place.Assignment.People.Contains(npc);
						if(!present) return false;
						apart &= present;
					}
				}
			}

			else if(origin is Story)
			{
				Story story = origin as Story;

				for (int index = 0; index < filteredItems.Count; index++)
				{
					if(filteredItems[index] is Person)
					{
						Person npc = filteredItems[index] as Person;
						
						bool present = !story.People.Contains(npc);
						if(!present) return false;
						apart &= present;
					}
				}
			}
			return apart;
		}

		/// <summary>
		/// These four person conditions always pass.
		/// </summary>
		static bool CheckPersonExplored(string xml)			{return true;}
		static bool CheckPersonBuilt(string xml)			{return true;}
		static bool CheckPersonForaged(string xml)			{return true;}
		static bool CheckPersonConsumed(string xml)			{return true;}

		#endregion PERSON

		#endregion Private Methods

	}

}
