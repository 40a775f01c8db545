/*
 * Drives a fill bar and a label from an Amount through a StatAnimator taken from the same object.
 * Setting Amount calls Refresh, which hands the animator a Change and then runs UpdateProgress.
 * UpdateProgress also runs on every animator onUpdate; it copies the animator's progress to the
 * fill width and chooses the label.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.Events;
namespace DriftwoodIsland
{
	public class AmountStatView : StatView
	{
		protected StatAnimator statAnimator;
		protected Amount amount;

		private string amountTextStr = string.Empty;

		public bool useDoneWhenFull { get; set; }
		public bool useEmptyWhenEmpty { get; set; }

		public override void Clear()
		{
		}

		public Amount Amount
		{
			get
			{
				return amount;
			}
			set
			{
				amount = value;
				Refresh();
			}
		}

		public override void Refresh()
		{
			base.Refresh();

			// early outs
			if(amount == null)
			{
				return;
			}

			//handle limited set
			if(!amount.Unlimited)
			{
				statAnimator.Change = amount.ToParticle();
				UpdateProgress();
			}
			else
			{
				// An unlimited amount is shown as min 0, current 1 and max 1, so progress becomes
				// 1 and the bar fills completely.
				Change change = new Change();
				change.min = 0;
				change.current = 1;
				change.max = 1;
				statAnimator.Change = change;
				UpdateProgress();
			}
		}

		protected override void Awake()
		{
			statAnimator = GetComponent<StatAnimator>();
			statAnimator.onUpdate += UpdateProgress;
		}

		public override void Init()
		{
			base.Init();
		}

		void UpdateProgress()
		{
			fullImage.rectTransform.anchorMax = new UnityEngine.Vector2(statAnimator.progress, fullImage.rectTransform.anchorMax.y);

			string newStr = null;
			if(statAnimator.progress == 1 && useDoneWhenFull && !amount.Unlimited)
			{
				newStr = "DONE";
			}
			else if(statAnimator.progress == 0 && useEmptyWhenEmpty && !amount.Unlimited)
			{
				newStr = "EMPTY";
			}
			else if(amount.Unlimited)
			{
				newStr = "∞";
			}
			else
			{
				newStr = DisplayUtil.ToString(statAnimator.Current, statAnimator.Max, showCurrent, showMax, showSign);
			}


			// The label is assigned only when the chosen string differs from the last one, so
			// repeated animator updates with the same value don't rewrite it.
			if(amountTextStr != newStr)
				amountTextStr = newStr;
			else
				return;

			if(statText != null)
				statText.text = amountTextStr;
		}


	}
}
