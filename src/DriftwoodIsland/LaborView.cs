/*
 * Shows one labor location as a selectable side entry, with a production stat, one slot view per
 * worker slot and an animator that plays while workers are assigned. Init clears and then rebuilds
 * the button listener, and a click refreshes, selects and focuses this entry in Game.LaborView.
 * Refresh keeps the slot views in step with model.Slots and the assigned people. Clicking an
 * occupied slot removes that person and refreshes the whole labor view.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

// Namespace
namespace DriftwoodIsland
{
	public class LaborView : SideLocationView<Labor>
	{
		#region Inspector

		[SerializeField]
		private Animator laborAnimator = null;

		#endregion

		#region Fields/Properties

		private LaborProductionStatView laborProductionStatView = null;
		/// <summary>
		/// Animator speed: 1.5 normally, and 3.0 while the world's bottle effect is active.
		/// </summary>
		private float speed = 1.5f;
		#endregion

		#region Fields/Properties

		protected Button button;

		#endregion

		#region Lifecycle

		protected override void Awake()
		{
			base.Awake();

			button = GetComponent<Button>();
		}

		public override void Init()
		{
			// Clear runs first so that calling Init again does not leave a second SelectThis
			// listener on the button.
			Clear();

			base.Init();

			button.onClick.AddListener(SelectThis);

			if (laborAnimator != null)
			{
				laborAnimator.gameObject.SetActive(false);
			}
		}

		protected void SelectThis()
		{
			Log.log(this, "selected: {0}", Model.Id);

			Game.LaborView.Refresh();
			Game.LaborView.Select(this);
			Game.LaborView.Focus(this);
		}

		public override void OnModelChange()
		{
			icon.sprite = Collection.GetIcon(Model.IconInfo.IconId);
			iconShadowNormal.sprite = iconShadowActive.sprite = icon.sprite;

			// The nobr tags keep each decorative sprite on the same line as the title next to it.
			nameTxt.text = string.Format("<nobr><i><b><sprite name=\"general_scrollbar_detail2\"></b></i> </nobr>{0}<nobr> <i><b><sprite name=\"general_scrollbar_detail2\"></b></i></nobr>", Model.DescriptionInfo.Title);

			base.OnModelChange();
		}

		public override void Refresh()
		{
			base.Refresh();

			if (model == null) return;
			if (model.IsLocked()) return;

			// The main stats are built once per Clear cycle, because Clear sets this field back to
			// null.
			if (laborProductionStatView == null)
			{
				mainStats.Add<GainTitleStatView>();
				laborProductionStatView = mainStats.Add<LaborProductionStatView>();
				laborProductionStatView.Init();
				laborProductionStatView.ShowCurrent = true;
				laborProductionStatView.ShowMax = false;
				laborProductionStatView.ShowSign = true;
				mainStats.Add<SpacerStatView>();
			}

			int slots = model.Slots;

			// Extra slot views are dropped from the front until the count matches. For example, 5
			// views and 3 slots removes index 0 twice.
			while (changableStats.Count > slots)
			{
				changableStats.Remove(0);
			}

			int viewCount = changableStats.Count;

			// Existing slot views are reused by index, and views are added only for indexes past
			// the current count.
			for (int i = 0; i < slots; i++)
			{
				PersonSlotStatView man = null;

				if (i >= viewCount)
				{
					man = changableStats.Add<PersonSlotStatView>();
				}
				else if (i < viewCount)
				{
					man = changableStats.Get<PersonSlotStatView>(i);
				}

				man.UseTime = true;
				man.ShowTime = Game.LaborView.ShowTime;

				// A slot with a person routes clicks to Remove. An empty slot gets a null model
				// and its handler is detached.
				if (model.Assignment.People != null && model.Assignment.People.Count > i)
				{
					man.Model = model.Assignment.People[i];
					man.onClick += Remove;
				}
				else
				{
					man.Model = null;
					man.onClick -= Remove;
				}
			}

			// The production modifier is computed at the projected current time, not the last
			// stored time.
			laborProductionStatView.ItemModifier = model.Calculate(Hourglass.ProjectedNow);

			if (selected == true)
			{
				iconShadowActive.enabled = true;
				iconShadowNormal.enabled = false;

				if (backSelected.gameObject.activeSelf == false)
					backSelected.gameObject.SetActive(true);

				if (backNormal.gameObject.activeSelf == true)
					backNormal.gameObject.SetActive(false);
			}
			else
			{
				iconShadowActive.enabled = false;
				iconShadowNormal.enabled = true;

				if (backSelected.gameObject.activeSelf == true)
					backSelected.gameObject.SetActive(false);

				if (backNormal.gameObject.activeSelf == false)
					backNormal.gameObject.SetActive(true);
			}

			// The animator shows only while the location is occupied and has at least one assigned
			// person.
			if (model.IsOccupied() == true && model.Assignment.People != null && model.Assignment.People.Count > 0)
			{
				if (laborAnimator.gameObject.activeSelf == false)
				{
					laborAnimator.gameObject.SetActive(true);
				}

				speed = Collection.GameData.World.BottleEffect.IsActive() == true ? 3.0f : 1.5f;

				if (laborAnimator.isActiveAndEnabled == true && Mathf.Approximately(laborAnimator.speed, speed) == false)
				{
					laborAnimator.speed = speed;
				}
			}
			else if (laborAnimator.gameObject.activeSelf == true)
			{
				laborAnimator.gameObject.SetActive(false);
			}
		}

		protected virtual void Remove(Person person)
		{
			model.Remove(person);
			// Refreshing the whole labor view, not only this entry, rebuilds every slot after the
			// person leaves.
			Game.LaborView.Refresh();
		}

		#endregion

		#region Lifecycle

		public override void Clear()
		{
			button.onClick.RemoveAllListeners();

			base.Clear();

			// Setting this to null makes the next Refresh add the main stat rows again.
			laborProductionStatView = null;

			selected = false;
		}

		#endregion
	}
}
