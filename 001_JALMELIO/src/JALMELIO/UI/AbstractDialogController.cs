/*
 * Base class for dialog views. Its lifecycle hooks are empty virtuals for subclasses to override.
 * Present, Dismiss, Reveal and Cover each run their callback at once unless a subclass overrides
 * them.
 */
using System;

namespace JALMELIO.UI
{
    public abstract class AbstractDialogController : AbstractViewController
    {
        public virtual void Setup(params object[] args)
        {

        }

        public virtual void OnPush()
        {

        }

        public virtual void OnPop()
        {

        }

        public virtual void OnShow()
        {

        }

        public virtual void OnHide()
        {

        }

        public virtual void OnPresent()
        {

        }

        public virtual void OnReveal()
        {

        }

        #region Lifecycle

        /// <summary>
        /// Calls onComplete synchronously and skips it when null, so callers may pass null when
        /// they need no notice.
        /// </summary>
        public virtual void Present(Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public virtual void Dismiss(Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public virtual void Reveal(Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public virtual void Cover(Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Returns true for any arguments, including none; subclasses override this to decide from
        /// the args.
        /// </summary>
        public virtual bool CanReuse(params object[] args)
        {
            return true;
        }

        #endregion
    }
}
