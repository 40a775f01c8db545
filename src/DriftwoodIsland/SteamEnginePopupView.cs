/*
 * Popup for starting the steam engine. Init builds a gem cost from an XML template filled with the
 * configured engine cost. Refresh shows the first price tag, set to zero while no time machine
 * effect exists. OnClick starts the engine for free in that case; otherwise it pays if it can, or
 * opens the missing-resources view with a callback that runs OnClick again.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class SteamEnginePopupView : PopupView 
    {
		[SerializeField] private TextMeshProUGUI textButton;

        private TimeMashineView steamEngine;
        private CostGain costGain;

        public TimeMashineView SteamEngine
        {
            get { return steamEngine; }
            set
            {
                steamEngine = value;
            }
        }




        public override void Init () 
        {
            base.Init ();

            string str = @"<shopItem id=""steam_engine"" type=""part"">
					<cost id=""resource_gem"" value=""{0}"">
						<itemModifier id=""resource_gem"" current=""-{0}"" />
					</cost>
				</shopItem>";
            // The template's {0} takes the configured cost both as the price and as a negative gem
            // modifier: a cost of 50 gives value 50 and current -50.
            CostGain _costGain = new CostGain (Collection.Factory.CreateXmlDocument (string.Format (str, GlobalSettings.GetValue (GlobalSettings.Category.STEAM_ENGINE_COST))).FirstChild, null);
            costGain = _costGain;

            Refresh ();
        }

        public override void Refresh ()
        {
            base.Refresh ();

            // Only the first price tag is shown on the button.
            ShopManager.PriceTag priceTag = ShopManager.instance.GetPriceTags (costGain)[0];

            // initial animation, final gem animation is always free
            if (Collection.GameData.World.TimeMashineEffect == null)
            {
                priceTag.value = 0;
            }

            textButton.text = DisplayUtil.ToString (priceTag, true, true, false);
        }

        //On Click
        public void OnClick()
        {
            if (Collection.GameData.World.TimeMashineEffect == null)
            {
                steamEngine.Begin ();
                
				OnClose ();
            }
			else if (ShopManager.instance.CanPay (costGain))
            {
                ShopManager.instance.TryToPay (costGain, null, null);
                steamEngine.Begin ();
                
				OnClose ();
            }
			else
            {
                MissingInfo missingInfo = MissingManager.instance.Buy(costGain);
				// The callback is OnClick, so all three branches are evaluated again when the
				// missing info invokes it.
				missingInfo.callback = OnClick;
                MissingView.instance.Show(missingInfo);
            }
        }
    }
}
