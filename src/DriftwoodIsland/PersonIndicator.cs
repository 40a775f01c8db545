/*
 * Shows an on/off marker for a person with two images. Turning it on pops the on image in with a
 * scale tween, and turning it off swaps back to the off image.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland{
	public class PersonIndicator : ContainerView<Person> {
		[SerializeField]
		private Image imageOff;
		[SerializeField]
		private Image imageOn;
		[SerializeField]
		protected bool on;
		protected bool init;

		public bool On{
			get { return on; }
			set {
				bool was = value;
				// The first assignment always applies, because init is still false. After that,
				// assigning the current value is ignored.
				if (was == on && init)
					return;
				on = value;
				init = true;
				if (on) {
					Show ();
				} else {
					Hide ();
				}
			}
		}

		public void Show(){
			imageOn.gameObject.SetActive (true);
			imageOff.gameObject.SetActive (false);
			// The on image starts at zero scale and grows to full size over 0.2 seconds.
			imageOn.transform.localScale = Vector3.zero;
			imageOn.gameObject.transform.DOScale(1, 0.2f).SetEase(Ease.OutQuad);
		}

		public void Hide(){
			imageOn.gameObject.SetActive (false);
			imageOff.gameObject.SetActive (true);
			imageOff.gameObject.transform.localScale = Vector3.one;
		}
	}
}
