/*
 * Base for context menu rows. Each row records its full height on Awake. On Setup it keeps a
 * reference to the parent menu and decides whether to show. The parent sums GetAdjustedHeightDiff
 * over all rows: by default a hidden row gives back its full height and a shown row gives back
 * nothing. The base Setup hides the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class RealmContextControlItemController : MonoBehaviour {
    public float FullHeight { get; private set; }

    protected RealmContextControlController parent { get; private set; }

    private void Awake()
    {
        OnAwake();
    }

    protected virtual void OnAwake()
    {
        var layoutElement = this.GetComponent<LayoutElement>();
        InitHeight(layoutElement);        
    }

    protected virtual void InitHeight(LayoutElement layoutElement)
    {
        if (layoutElement != null)
        {
            // Uses the preferred height when it is positive, else the minimum. Without a
            // LayoutElement, FullHeight stays 0 and the row gives back nothing.
            this.FullHeight = layoutElement.preferredHeight > 0f ? layoutElement.preferredHeight : layoutElement.minHeight;
        }
    }

    protected void InternalSetup(RealmContextControlController parent)
    {
        this.parent = parent;
    }

    public virtual void Setup(RealmContextControlController parent)
    {
        InternalSetup(parent);
        this.gameObject.SetActive(false);        
    }

    public virtual float GetAdjustedHeightDiff()
    {
        return this.gameObject.activeSelf ? 0f : this.FullHeight;
    }
}
