/*
 * A store table cell whose SetStyle copies a Style's top and bottom fill colours and its bevel
 * sprite onto the panel and bevel; this base method does not apply textColor or showBannerIcons.
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class StoreMenuCellController : TableViewCell {

    public Panel panel;
    public Image bevel;

    [System.Serializable]
    public class Style {
        public Color topFillColor;
        public Color bottomFillColor;
        public Sprite bevelSprite;
        public Color textColor;
        public bool showBannerIcons;
    }

    public virtual void SetStyle(Style style) {
        panel.TopFillColor = style.topFillColor;
        panel.BottomFillColor = style.bottomFillColor;
        bevel.sprite = style.bevelSprite;
    }
    
}
