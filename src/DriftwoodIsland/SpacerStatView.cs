/*
 * A stat row that is blank vertical space: Space writes its value to the LayoutElement's preferred
 * height, so it works only after Awake has cached that component.
 */
using UnityEngine.UI;
using UnityEngine;

namespace DriftwoodIsland {
    [RequireComponent(typeof(LayoutElement))]
    public class SpacerStatView : StatView {

        LayoutElement layoutElement;

        [SerializeField]
        int space = 2;

       protected override void Awake () {
			this.layoutElement = this.GetComponent<LayoutElement> ();
			this.Space = this.space;
       }

		public int Space {
			get { return this.space; }
			set { 
				this.space = value;
				this.layoutElement.preferredHeight = this.space;
			}
		}
	}
}
