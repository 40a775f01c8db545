/*
 * Manages the work assignments held in Collection.GameData.Assignments and raises events when they
 * are added, removed or completed. Reserved assignments run once: Add(location, person) creates or
 * joins one, Send activates it through Begin with a duration, and Tick completes and removes it
 * once progress reaches 1. Permanent assignments repeat: each Tick sets End to now, fires
 * completion and restarts Start. Locations and people link back to their assignment, and Verify
 * checks those links both ways. Forest workers carry per-person start stamps, and the timing
 * helpers measure a LABOR_MAX_DURATION window from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	public static class Work
	{
		public static WorkEvent<Assignment> OnAssignmentComplete = new WorkEvent<Assignment>();
		public static WorkEvent<Assignment> OnAssignmentAdd = new WorkEvent<Assignment>();
		public static WorkEvent<Assignment> OnAssignmentRemove = new WorkEvent<Assignment>();
		public static WorkEvent<List<Person>> OnPeopleRemove = new WorkEvent<List<Person>>();
		public static WorkEvent<List<Person>> OnPeopleAdd = new WorkEvent<List<Person>>();

		/// <summary>
		/// The next cycle of each Permanent assignment starts from the projected now.
		/// </summary>
		public static void InitLabor()
		{
			if (Collection.GameData.Assignments == null || Collection.GameData.Assignments.Count == 0)
				return;

			for (var i = Collection.GameData.Assignments.Count - 1; i >= 0; i--) {
				var assignment = Collection.GameData.Assignments[i];
				if (assignment.Type != AssignmentType.Permanent)
					continue;
				assignment.Start = Hourglass.ProjectedNow;
				assignment.End = Hourglass.ProjectedNow;
			}
		}

		/// <summary>
		/// Advances LaborManager first, then each assignment. The loop runs backward because
		/// completing a Reserved assignment removes it from the list.
		/// </summary>
		public static void Tick()
		{
            LaborManager.instance.Tick();
			if (Collection.GameData.Assignments == null || Collection.GameData.Assignments.Count == 0) {
				return;
			}
			
			for (var i = Collection.GameData.Assignments.Count - 1; i >= 0; i--) {
				var assignment = Collection.GameData.Assignments[i];
				TickAssignment(assignment);
			}
		}

		private static void TickAssignment(Assignment assignment)
		{
			// An assignment on a locked or blacklisted location is cancelled instead of advanced.
			if (assignment != null && assignment.Location != null) {
				if (assignment.Location.IsLocked() || assignment.Location.IsBlacklisted()) {
					Cancel(assignment);
					return;
				}
			}

			switch (assignment.Type) {
			case AssignmentType.Reserved:
				switch (assignment.State) {
				case AssignmentState.InactiveNotEnoughPeople:
					break;
				case AssignmentState.InactiveNotEnoughMeterial:
					break;
				case AssignmentState.Active:
					
					// The progress read here is written back through the two-argument overload
					// before the completion test.
					var progress = BaseExtension.Progress(assignment);
					BaseExtension.Progress(assignment, progress);
					
					if (progress >= 1) {
						End(assignment);
						break;
					}
					
					break;
				}
				break;
			
			case AssignmentType.Permanent:
				// Each permanent cycle ends at the projected now, so End reports the span from
				// Start before Begin moves Start.
				assignment.End = Hourglass.ProjectedNow;
				var labor = assignment.Location as Labor;
				if (labor != null && labor.Type == LaborType.Forest &&
				    assignment.People != null && assignment.People.Count > 0) {
					// Workers whose window has passed are removed and re-added, which drops their
					// stamp and records a new one at now. Iterating backward keeps the re-appended
					// person, now past index i, from being visited again. Re-adding also sets
					// State to InactiveNotEnoughMeterial.
					for (var i = assignment.People.Count - 1; i >= 0; i--) {
						var person = assignment.People[i];
						if (IsProducing(person, Hourglass.ProjectedNow))
							continue;
						Remove(assignment.Location, person);
						Add(assignment.Location, person);
					}
				}
				End(assignment);
				break;
			}
		}

		/// <summary>
		/// Acts as a membership test by reference: returns the same object when it is in game data,
		/// else null.
		/// </summary>
		public static Assignment Find(Assignment assignment)
		{
			for (int i = 0; i < Collection.GameData.Assignments.Count; i++) {
				if (Collection.GameData.Assignments[i] == assignment)
					return Collection.GameData.Assignments[i];
			}
			return null;
		}

		public static Assignment Find(Location location)
		{
			for (int i = 0; i < Collection.GameData.Assignments.Count; i++) {
				if (Collection.GameData.Assignments[i].Location == location)
					return Collection.GameData.Assignments[i];
			}
			return null;
		}

		public static Assignment Find(Person person)
		{
			for (int i = 0; i < Collection.GameData.Assignments.Count; i++) {
				for (var j = 0; j < Collection.GameData.Assignments[i].People.Count; j++) {
					if (Collection.GameData.Assignments[i].People[j] == person)
						return Collection.GameData.Assignments[i];
				}
			}
			return null;
		}

		/// <summary>
		/// A Reserved assignment starts only from InactiveNotEnoughMeterial, so sending an Active
		/// one does nothing. Its End is Start plus the location's duration, or Start itself for a
		/// forage that has consumables.
		/// </summary>
		private static void Begin(Assignment assignment)
		{
			switch (assignment.Type) {
				case AssignmentType.Reserved:
					if (assignment.State != AssignmentState.InactiveNotEnoughMeterial)
						break;
					assignment.Start = Hourglass.ProjectedNow;
					var forage = assignment.Location as Forage;
					var duration = forage != null && forage.HasConsumables() ? TimeSpan.Zero : DurationExtension.Duration(assignment.Location);
					assignment.End = assignment.Start.Add(duration);
					assignment.Progress = 0;
					assignment.State = AssignmentState.Active;
					break;
				case AssignmentType.Permanent:
					assignment.Start = Hourglass.ProjectedNow;
					break;
			}
		}

		/// <summary>
		/// Listeners see the assignment before Remove detaches its people or Begin resets its
		/// Start.
		/// </summary>
		private static void End(Assignment assignment)
		{
			if (assignment == null)
				return;
			
			switch (assignment.Type) {
				case AssignmentType.Reserved:
					OnAssignmentComplete.Invoke(assignment);
					Remove( assignment );
					break;
				
				case AssignmentType.Permanent:
					OnAssignmentComplete.Invoke(assignment);
					Begin( assignment );
					break;
			}
		}

		/// <summary>
		/// Creates an assignment only when the location has none. It starts in
		/// InactiveNotEnoughPeople with an empty People list.
		/// </summary>
		public static void AddPermanent(Location location)
		{
			var assignment = Find(location);
			if (assignment == null) {
				Log.log(Game.Instance, "add permanent : {0}", location.Id);
				assignment = new Assignment();
				assignment.Type = AssignmentType.Permanent;
				Collection.GameData.Assignments.Add(assignment);
				assignment.State = AssignmentState.InactiveNotEnoughPeople;
				location.Assignment = assignment;
				assignment.Location = location;
				assignment.Start = Hourglass.ProjectedNow;
				assignment.People = new List<Person>();
				OnAssignmentAdd.Invoke(assignment);
			}
		}

		public static void RemovePermanent(Location location)
		{
			var assignment = Find(location);
			if (assignment != null) {
				Log.log(Game.Instance, "remove permanent : {0}", location.Id);
				assignment.Location = null;
				location.Assignment = null;
				Collection.GameData.Assignments.Remove(assignment);
				OnAssignmentRemove.Invoke(assignment);
			}
		}

		/// <summary>
		/// With force, the default, every forest worker is restarted. Without it, only workers
		/// whose window has ended are restarted.
		/// </summary>
		public static void ResetAllTimers(bool force = true)
		{
			for (int i = Collection.GameData.Assignments.Count - 1; i >= 0; i--) {
				var assignment = Collection.GameData.Assignments[i];
				ResetTimer(assignment, force);
			}
		}

		private static void ResetTimer(Assignment assignment, bool force = false)
		{
			var labor = assignment.Location as Labor;
			if (labor != null && labor.Type == LaborType.Forest &&
			    assignment.People != null && assignment.People.Count > 0) {
				for (var i = assignment.People.Count - 1; i >= 0; i--) {
					var person = assignment.People[i];
					if (IsProducing(person, Hourglass.ProjectedNow) && ! force)
						continue;
					Remove(assignment.Location, person);
					Add(assignment.Location, person);
				}
			}
		}

		/// <summary>
		/// Only a new assignment is inserted, so forceWorking does nothing for one already in game
		/// data.
		/// </summary>
		public static void Add(Assignment assignment, bool forceWorking = false)
		{
			if (!Collection.GameData.Assignments.Contains(assignment)) {
				Collection.GameData.Assignments.Add(assignment);
				if (forceWorking) {
					assignment.State = AssignmentState.Active;
				}
				OnAssignmentAdd.Invoke(assignment);
			}
		}

		/// <summary>
		/// Joins the person to the location's assignment, creating a Reserved one when none exists.
		/// State drops to InactiveNotEnoughMeterial even on an Active assignment, so a later Send
		/// restarts it at Progress 0. A stamp is recorded only when the person first joins. The
		/// location is paid for only while unpaid.
		/// </summary>
		public static void Add(Location location, Person person)
		{
			var assignment = Find(location);
			if (assignment == null) {
				assignment = new Assignment();
				assignment.Type = AssignmentType.Reserved;
				assignment.State = AssignmentState.InactiveNotEnoughMeterial;
				location.Assignment = assignment;
				assignment.Location = location;
				assignment.People = null;
			}

			assignment.State = AssignmentState.InactiveNotEnoughMeterial;
			
			person.Assignment = assignment;
			person.ToLocation = assignment.Location;
			
			if (assignment.People == null)
				assignment.People = new List<Person>();
			
			if (!assignment.People.Contains(person)) {
				assignment.People.Add(person);
				if (assignment.TimeStamps == null)
					assignment.TimeStamps = new Dictionary<Person, DateTime>();
				if (!assignment.TimeStamps.ContainsKey(person))
					assignment.TimeStamps.Add(person, Hourglass.ProjectedNow);
			}

			if (!location.IsPayed()) {
				location.Pay();
			}

			Add(assignment);
			OnPeopleAdd.Invoke(new List<Person>() { person });
		}

		/// <summary>
		/// Sets the location as the person's FromLocation. When no people remain, the assignment
		/// becomes InactiveNotEnoughPeople but stays in game data. OnPeopleRemove fires whenever
		/// the location has an assignment, even if the person wasn't in it.
		/// </summary>
		public static void Remove(Location location, Person person)
		{
			if (location == null)
				return;

			var assignment = Find(location);
			if (assignment == null)
				return;
			
			if (assignment != null && assignment.People != null && assignment.People.Contains(person)) {
				if (assignment.TimeStamps != null)
					assignment.TimeStamps.Remove(person);
				assignment.People.Remove(person);
			}
			
			if (person != null) {
				person.FromLocation = assignment.Location;
				person.Assignment = null;
			}
			
			if (assignment.People != null && assignment.People.Count == 0)
				assignment.State = AssignmentState.InactiveNotEnoughPeople;

			OnPeopleRemove.Invoke(new List<Person>() { person });
		}

		public static void Remove(Assignment assignment)
		{
			if (assignment == null)
				return;
			
			if (assignment.Location != null)
				assignment.Location.Assignment = null;
			
			if (assignment.People != null) {
				for (var i = 0; i < assignment.People.Count; i++) {
					assignment.People[i].FromLocation = assignment.Location;
					assignment.People[i].Assignment = null;
					if (assignment.TimeStamps != null)
						assignment.TimeStamps.Remove(assignment.People[i]);
				}
				// Copied before Clear so the event receives the removed people.
				var removed = assignment.People.ToList();
				assignment.People.Clear();
				OnPeopleRemove.Invoke(removed);
			}
			
			assignment.State = AssignmentState.InactiveNotEnoughPeople;
			
			// OnAssignmentRemove fires only when the assignment was actually in game data.
			if (Collection.GameData.Assignments.Contains(assignment)) {
				Collection.GameData.Assignments.Remove(assignment);
				OnAssignmentRemove.Invoke(assignment);
			}
		}

		public static void SendAll()
		{
			for (int i = 0; i < Collection.GameData.Assignments.Count; i++) {
				Send(Collection.GameData.Assignments[i]);
			}
		}

		public static void Send(Assignment assignment)
		{
			if (assignment.Type != AssignmentType.Reserved)
				return;
			
			Begin(assignment);
		}

		public static void Send(Location location)
		{
			var assignment = Find(location);
			if (assignment != null) {
				Send(assignment);
			}
		}

		/// <summary>
		/// Without a version override the assignment is rushed outright. With Half, it completes
		/// only when its countdown is at most RUSH_RANGE_1 seconds; otherwise it gains half its
		/// missing progress.
		/// </summary>
		public static void Rush(Location location)
		{
			var assignment = Find(location);
			if (assignment != null) {
				if (Collection.CookBook.VersionOverride != null) {
					switch (Collection.CookBook.VersionOverride.RushType) {
						case RushType.Full:
							Rush(assignment);
							break;
						case RushType.Promotional:
							Rush(assignment);
							break;
						case RushType.Half:
							if (DurationExtension.Countdown(assignment).TotalSeconds <= GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_1))
								Rush(assignment);
							else
								HalfMissing(assignment);
							break;
					}
				} else {
					Rush(assignment);
				}
			}
		}

		/// <summary>
		/// Closes half the gap to 1: progress 0.4 becomes 0.5 + 0.2 = 0.7.
		/// </summary>
		public static void HalfMissing(Assignment assignment)
		{
			var progress = 0.5 + 0.5 * BaseExtension.Progress(assignment);
			BaseExtension.Progress(assignment, progress);
		}

		/// <summary>
		/// Only sets progress to 1; End and removal are left to TickAssignment.
		/// </summary>
		public static void Rush(Assignment assignment)
		{
			BaseExtension.Progress(assignment, 1);
		}

		public static void Cancel(Location location)
		{
			var assignment = Find(location);
			if (assignment != null) {
				Cancel(assignment);
			}
		}

		/// <summary>
		/// A Reserved assignment is discarded along with its people. A Permanent one restarts
		/// through Begin without firing OnAssignmentComplete.
		/// </summary>
		public static void Cancel(Assignment assignment)
		{
			if (assignment == null)
				return;
			
			switch (assignment.Type) {
				case AssignmentType.Reserved:
					Remove(assignment);
					break;
				
				case AssignmentType.Permanent:
					Begin(assignment);
					break;
			}
		}

		/// <summary>
		/// True only when the person is unlocked and busy, has a valid assignment, and is listed in
		/// that assignment's People.
		/// </summary>
		public static bool Verify(Person person)
		{
			return !person.IsLocked() && person.IsBusy() && Verify(person.Assignment) && person.Assignment.People != null &&
			       person.Assignment.People.Contains(person);
		}

		public static bool Verify(Location location)
		{
			return location.Assignment != null && Verify(location.Assignment);
		}

		/// <summary>
		/// Requires the assignment to be in game data with a matching two-way location link.
		/// Reserved ones also need people who all point back to it; Permanent ones may have none.
		/// </summary>
		public static bool Verify(Assignment assignment)
		{
			assignment = Find(assignment);
			if (assignment == null) {
				// Assignment is not in game data
				return false;
			}
			if (assignment.Location == null) {
				// Assigment has no location
				return false;
			}
			if (assignment.Location.Assignment == null) {
				// Assignment location has no link to assignment
				return false;
			}
			if (assignment.Location.Assignment != assignment) {
				// Assignment link to assignment is outdated
				return false;
			}
			if (assignment.Type == AssignmentType.Reserved) {
				if (assignment.People == null || assignment.People.Count == 0) {
					// Assignment has no people
					return false;
				}
			}
			if (assignment.Type == AssignmentType.Reserved && assignment.People.Count > 0) {
				foreach (var person in assignment.People) {
					if (person.Assignment == null) {
						// Assginments person has no link to assignment
						return false;
					}
					if (person.Assignment != assignment) {
						// Assginments person link to assignment is outdated
						return false;
					}
				}
			}
			return true;
		}

		public static void Inspect(Person person, Assignment assignment)
		{
			Log.green(person.Id + " has assignment: " + (person.Assignment != null && person.Assignment == assignment));
		}

		public static void Inspect(Location location, Assignment assignment)
		{
			Log.green(location.Id + " has assignment: " + (location.Assignment != null && location.Assignment == assignment));
		}

		public static void Inspect(Assignment assignment)
		{
			Log.green("assignment exist in GameData: " + (Find(assignment) != null));
			Inspect(assignment.Location, assignment);
			if (assignment.People != null) {
				foreach (var person in assignment.People) {
					Inspect(person, assignment);
				}
			}
		}

		/// <summary>
		/// Returns the person's stored stamp and records the projected now on the first call, so a
		/// query alone creates the stamp. A person who isn't busy gets now, and nothing is stored.
		/// </summary>
		public static DateTime WorkStart(Person person)
		{
			var timestamp = Hourglass.ProjectedNow;
			if (!person.IsBusy()) {
				return Hourglass.ProjectedNow;
			}
			if (person.Assignment.TimeStamps == null)
				person.Assignment.TimeStamps = new Dictionary<Person, DateTime>();
			if (!person.Assignment.TimeStamps.TryGetValue(person, out timestamp)) {
				timestamp = Hourglass.ProjectedNow;
				person.Assignment.TimeStamps.Add(person, timestamp);
			}
			return timestamp;
		}

		/// <summary>
		/// Example: a stamp at 10:00 with LABOR_MAX_DURATION 3600 gives 11:00.
		/// </summary>
		public static DateTime WorkEnd(Person person)
		{
			var start = WorkStart(person);
			var duration = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.LABOR_MAX_DURATION));
			return start + duration;
		}

		/// <summary>
		/// The window is half-open, so a time equal to WorkEnd no longer counts as producing.
		/// </summary>
		public static bool IsProducing(Person person, DateTime time)
		{
			if (!person.IsBusy())
				return false;
			var start = WorkStart(person);
			var end = WorkEnd(person);
			return (start <= time && time < end);
		}

		/// <summary>
		/// The remaining part of the window, clamped to zero once the window has passed.
		/// </summary>
		public static TimeSpan TimeLeft(Person person)
		{
			if (!person.IsBusy())
				return TimeSpan.Zero;
			var timestamp = WorkStart(person);
			var elapsed = Hourglass.ProjectedNow - timestamp;
			var duration = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.LABOR_MAX_DURATION));
			var left = duration - elapsed;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}

		/// <summary>
		/// Overlap of the given span with the work window. For example, a window of 10:00 to 11:00
		/// and a span of 10:30 to 12:00 give 30 minutes. No overlap gives zero.
		/// </summary>
		public static TimeSpan TimeWorked(Person person, DateTime start, DateTime end)
		{
			var s = WorkStart(person);
			var e = WorkEnd(person);
			if (start < e && end > s) {
				var worktimeStart = s < start ? start : s;
				var worktimeEnd = e > end ? end : e;
				return worktimeEnd - worktimeStart;
			}
		
			return TimeSpan.Zero;
		}
	}
}
