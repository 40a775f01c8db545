using System;
using System.Collections.Generic;
using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// People working at a location (Work runs it): a reserved assignment runs from Start to End
	/// once, a permanent one (labor) restarts; TimeStamps holds when each person began. The
	/// location, its people and GameData.Assignments share one object, so it is stored by
	/// reference.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Assignment
	{
		[ProtoMember(1, AsReference = true)]
		public Location Location { get; set; }

		[ProtoMember(2, AsReference = true)]
		public List<Person> People { get; set; }

		public Dictionary<Person, DateTime> TimeStamps { get; set; }

		[ProtoMember(4)]
		public DateTime Start { get; set; }

		[ProtoMember(5)]
		public DateTime End { get; set; }

		[ProtoMember(6)]
		public AssignmentState State { get; set; }

		[ProtoMember(7)]
		public AssignmentType Type { get; set; }

		[ProtoMember(8)]
		public double Progress { get; set; }

		/// <summary>
		/// TimeStamps as saved: a list of (person, time) pairs, the person by reference.
		/// </summary>
		[ProtoMember(3)]
		private List<TimeStamp> savedTimeStamps;

		[ProtoBeforeSerialization]
		private void BeforeSerialize()
		{
			savedTimeStamps = null;
			if (TimeStamps != null) {
				savedTimeStamps = new List<TimeStamp>();
				foreach (KeyValuePair<Person, DateTime> pair in TimeStamps) {
					savedTimeStamps.Add(new TimeStamp { Person = pair.Key, Time = pair.Value });
				}
			}
		}

		[ProtoAfterSerialization]
		private void AfterSerialize()
		{
			savedTimeStamps = null;
		}

		[ProtoAfterDeserialization]
		private void AfterDeserialize()
		{
			TimeStamps = null;
			if (savedTimeStamps != null) {
				TimeStamps = new Dictionary<Person, DateTime>();
				foreach (TimeStamp stamp in savedTimeStamps) {
					if (stamp.Person != null) {
						TimeStamps[stamp.Person] = stamp.Time;
					}
				}
			}
			savedTimeStamps = null;
		}

		[ProtoContract]
		private class TimeStamp
		{
			[ProtoMember(1, AsReference = true)]
			public Person Person { get; set; }

			[ProtoMember(2)]
			public DateTime Time { get; set; }
		}
	}
}
