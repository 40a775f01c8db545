/*
 * Base for views bound to a model object; assigning Model calls OnModelChange only when the
 * reference differs, and calls Refresh whenever the model is non-null, even when the same object
 * is assigned again.
 */
namespace OblaVan
{
    public class ContainerView<T> : BasicView where T : class
    {
        protected T model;

        public virtual T Model
        {
            get { return model; }
            set
            {
                if (value != model)
                {
                    model = value;
                    OnModelChange();
                }

                if (model != null)
                {
                    Refresh();
                }
            }
        }

        public virtual void OnModelChange()
        {
        }
    }
}
