/*
 * Fills an item widget: writes text and font size into either the left or the right label, leaving
 * the other unchanged, and always sets the image sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemImageController : MonoBehaviour {
    
    public Text leftText;
    public Text rightText;
    public Image image;

    public void setup(bool showleftText, string text, Sprite image, int fontsize=40) {
        if (showleftText) {
            leftText.text = text;
            leftText.fontSize = fontsize;
        }
        else {
            rightText.text = text;
            rightText.fontSize = fontsize;
        }
        this.image.sprite = image;

    }
}
