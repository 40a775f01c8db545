/*
 * A lazily created singleton that tracks the stack of open views and raises onBack with the view a
 * back request should close. Views register through Add and Remove, which ignore duplicates and
 * unknown views. Back with no argument targets the most recently added view, and a view passed in
 * is forwarded even if it is not tracked. Closing itself is left to onBack listeners, and Back
 * never changes the list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DriftwoodIsland.Data;

// Namespace
namespace DriftwoodIsland
{
	public class NavigationEvent : UnityEvent<GameObject>
	{

	}

	public class GameNavigation
	{
		#region Fields/Properties

		private static GameNavigation instance = null;

		public static GameNavigation Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameNavigation();
				}

				return instance;
			}
		}

		#endregion

		#region Fields/Properties

		private List<GameObject> list = new List<GameObject>();

		public NavigationEvent onBack = new NavigationEvent();

		#endregion

		#region Navigation
		public void Back()
		{
			Back(null);
		}

		public void Back( GameObject view )
		{
			// With nothing tracked and no view given, listeners still get a call, with null, so
			// they can handle a back press when nothing is open.
			if (list.Count == 0 && view == null )
			{
				Log();
				onBack.Invoke(null);
				return;
			}

			if (view != null && !list.Contains(view))
			{
				Log();
				onBack.Invoke(view);
				return;
			}

			if (view == null && list.Count > 0)
			{
				// The last entry is the most recently added view, so a plain Back closes the
				// topmost one.
				view = list[list.Count - 1];
			}

			if (view != null && list.Contains(view))
			{
				Log();
				onBack.Invoke(view);
			}
		}

		public void Add( GameObject view )
		{
			if (!list.Contains(view))
			{
				list.Add(view);
			}
		}

		public void Remove( GameObject view )
		{
			if (list.Contains(view))
			{
				list.Remove(view);
			}
		}

		public void Blocked()
		{
			global::Log.log(this, "Blocked!");

			// Shows the localized message with id 643 as a toast for 2.5 seconds.
			ToastView.AddToastMessage(Localization.Get(643), 2.5f);
		}
		#endregion

		#region Info

		public void Log()
		{
		}
		#endregion
	}
}
