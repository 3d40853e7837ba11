/*
 * Base class for popup views: Setup takes any arguments, and OnShow and OnHide are empty hooks.
 */
using UnityEngine.UI;

namespace JALMELIO.UI
{
    public abstract class AbstractPopupController : AbstractViewController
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

	}
}
