/*
 * Bubble showing a collected amount as "+" followed by the amount formatted by
 * KrakenUtility.FormatDecimal.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileCollectBubbleController : TileBubbleController
{
  public Text text;

  public void Setup(int amount)
  {
    text.text = string.Format("+{0}", KrakenUtility.FormatDecimal(amount, true, true));
  }

}
