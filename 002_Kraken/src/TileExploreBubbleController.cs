/*
 * Bubble showing an explore cost formatted by KrakenUtility.FormatDecimal, with no sign.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileExploreBubbleController : TileBubbleController
{
  public Text text;

  public void Setup(int cost)
  {
    text.text = KrakenUtility.FormatDecimal(cost, true, true);
  }
}
