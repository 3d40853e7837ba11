using System;
using UnityEngine.UI;

namespace JALMELIO.UI
{
    /// <summary>
    /// Base class for menus. Menus can be grouped by the value returned from GetGroupTag(), and can override the
    /// default hud setup with the "overrideHudConfiguration" and "hudConfiguration" fields.
    /// <seealso cref="HudConfiguration"/>
    /// </summary>
    public abstract class AbstractMenuController : AbstractViewController
    {
        [Serializable]
        public class HudConfiguration
        {
            /// <summary>
            /// Each flag selects one bar shown while this menu is active.
            /// </summary>
            public bool topHud;
            public bool resourceTopHud;
            public bool bottomHud;
        }

		/// <summary>
		/// Left false, hudConfiguration is ignored and the default hud setup applies.
		/// </summary>
		public bool overrideHudConfiguration = false;
		public HudConfiguration hudConfiguration;

        /// <summary>
        /// The groupTag defaults to the current type hash code. Override this method and return a custom integer
        /// if the Menu should be treated as part of a group of Menus that share the same groupTag.
        ///
        /// example:		GroupOneMenu.GetGroupTag() == GroupTwoMenu.GetGroupTag();
        /// <returns>An int|hash representing this Menu's linking group.</returns>
        /// </summary>
        public virtual int GetGroupTag()
        {
            // Each subclass type gets its own tag, so by default two menus share a group only if
            // they are the same type.
            return this.GetType().GetHashCode();
        }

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
    }
}
