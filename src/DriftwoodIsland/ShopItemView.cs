/*
 * Generic base for shop entries; it carries the cost/gain data for a ShopItem model.
 */
using DG.Tweening;
using UnityEngine;
using OblaVan;

namespace DriftwoodIsland
{
    public class ShopItemView<T> : ContainerView<T> where T : Data.ShopItem
    {
        [SerializeField]
        protected Data.ShopCostGain costGain = null;
        public Data.ShopCostGain CostGain
        {
            get
            {
                // When none is assigned, the getter builds one from the model, passed as both
                // arguments, and keeps it.
                if (costGain == null)
                    costGain = new Data.ShopCostGain(model, model);

                return costGain;
            }
            set
            {
                costGain = value;
                // Assigning triggers a Refresh, so the model should already be set by then.
                Refresh();
            }
        }

        protected bool enableBuying = true;
        public virtual bool EnableBuying
        {
            get { return enableBuying; }
            set { enableBuying = value; }
        }

        public override T Model
        {
            get { return base.Model; }
            // Writes the field directly instead of going through the base setter.
            set { model = value; }
        }
    }
}
