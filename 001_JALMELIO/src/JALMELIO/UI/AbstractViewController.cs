/*
 * UIBehaviour base for the view controllers, holding the parent screen reference and an
 * overridable OnBack.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALMELIO.UI
{
    public abstract class AbstractViewController : UIBehaviour
    {
        [HideInInspector]
        public BaseScreenController parentScreenController;

        public virtual void OnBack()
        {
        }
    }
}
