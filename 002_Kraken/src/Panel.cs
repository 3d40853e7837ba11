using UnityEngine;

/// <summary>
/// A UI panel filled with a vertical two-colour gradient: TopFillColor at the top edge fading to
/// BottomFillColor at the bottom edge.
/// </summary>
public class Panel : MonoBehaviour {

    [SerializeField]
    private Color topFillColor = Color.white;
    [SerializeField]
    private Color bottomFillColor = Color.white;

    public Color TopFillColor {
        get { return topFillColor; }
        set { topFillColor = value; }
    }

    public Color BottomFillColor {
        get { return bottomFillColor; }
        set { bottomFillColor = value; }
    }
}
