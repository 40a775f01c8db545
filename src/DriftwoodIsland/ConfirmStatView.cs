/*
 * Shows a confirm button whose background sprite and label color follow its interactable state.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;
namespace DriftwoodIsland
{
	public class ConfirmStatView : StatView
	{
		[SerializeField]
		private Sprite FullBackground;

		[SerializeField]
		private Sprite DisabledBackground;

		[SerializeField]
		private ComplexFontColor fullColor;

		[SerializeField]
		private ComplexFontColor disabledColor;

		public Button button;

		public bool Interactable
		{

			get
			{
				return button.interactable;
			}
			set
			{
				// Setting Interactable refreshes at once, so the sprite and color switch with the
				// state. Assigning button.interactable directly leaves them as they were until the
				// next Refresh.
				button.interactable = value;
				Refresh();
			}
		}

		public string Text
		{
			set
			{
				statText.text = value;
			}
		}


		public override void Refresh()
		{
			base.Refresh();

			button.image.overrideSprite = button.interactable ? FullBackground : DisabledBackground;
			statText.color = FontManager.Data.GetShaderColor(button.interactable ? fullColor : disabledColor);
		}
	}
}
