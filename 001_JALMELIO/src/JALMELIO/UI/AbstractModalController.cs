/*
 * Base class for modal views, with empty setup, show and hide hooks; WillHide returns true unless
 * a subclass overrides it.
 */
namespace JALMELIO.UI
{
    public abstract class AbstractModalController : AbstractViewController
    {
        public virtual void Setup(params object[] args)
        {

        }

        public virtual void OnShow()
        {

        }

        public virtual void OnHide()
        {

        }

        public virtual bool WillHide()
        {
            return true;
        }

	}
}
