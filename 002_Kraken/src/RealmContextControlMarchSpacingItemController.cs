/*
 * Blank spacer row, shown only when no site is selected and the march belongs to someone else,
 * which is when the march button row is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class RealmContextControlMarchSpacingItemController : RealmContextControlItemController {

    public override void Setup(RealmContextControlController parent)
    {
        InternalSetup(parent);
        this.gameObject.SetActive(parent.site == null && parent.march != null && !parent.march.OwnedByMe);
    }
}
