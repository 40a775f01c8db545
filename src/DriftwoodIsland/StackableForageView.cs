/*
 * A forage view that stands for a stack of forage items. The model is kept on one member of the
 * list, and a counter shows how many there are. Add and Remove change the list and refresh.
 * Process runs before rendering and moves the model to the first item when the current one is
 * missing or was removed, or to null when the list is empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using TMPro;

// Namespace
namespace DriftwoodIsland
{
	public class StackableForageView : ForageView
	{
		#region Inspector

		[Header("Stackable")]
		[SerializeField]
		protected GameObject counterView;
		[SerializeField]
		protected TextMeshProUGUI counterText;

		private List<Forage> list = new List<Forage>();

		public int Count{ get{ return list.Count; } }

		#endregion

		#region Lifecycle

		public override void Init()
		{
			Clear();

			base.Init();
		}

		public override void OnModelChange()
		{
			// With no model, only Process runs, so the base view is skipped while the stack may
			// still choose a new model.
			if (model == null)
			{
				Process();
				return;
			}

			base.OnModelChange();
		}

		public override void Refresh()
		{
			Process();

			// An empty stack renders nothing, so the counter keeps its last text.
			if (model == null)
				return;

			base.Refresh();

			counterText.text = "<sprite name=\"enT\">" + Count.ToString();
		}

		public void Add( Forage m )
		{
			list.Add(m);
			Refresh();
		}

		public void Remove( Forage m )
		{
			list.Remove(m);
			Refresh();
		}

		private void Process()
		{
			if (model == null && Count > 0)
			{
				Model = list[0];
			}

			// If the shown item was removed but others remain, the first remaining item takes its
			// place.
			if (model != null && !list.Contains(model) && Count > 0)
			{
				Model = list[0];
			}

			if (model != null && Count == 0)
			{
				Model = null;
			}
		}

		public override void Clear()
		{
			list.Clear();
			base.Clear();
		}

		#endregion
	}
}
