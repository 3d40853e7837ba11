/*
 * Controls a tile bubble made of sprites, UI images and texts. Bounce plays the bubble and shadow
 * animations together. Setting interactable to false drops every child's alpha to half, and
 * setting it true restores full alpha, keeping each child's color. SetColor changes the tint but
 * keeps each child's alpha, so tint and interactable state can be applied in either order.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileBubbleController : MonoBehaviour
{
  public string bubbleTag;
  public Canvas canvas;
  public Animation bubbleAnimation;
  public Animation shadowAnimation;

  public SpriteRenderer[] spriteChildren;
  public Image[] imageChildren;
  public Text[] textChildren;

  private float alpha = 0.5f;
  
  private bool _interactable = true;

  public virtual void Bounce()
  {
    bubbleAnimation.Play();
    shadowAnimation.Play();
  }

  public bool interactable
  {
    get { return _interactable; }
    set
    {
      _interactable = value;

      // This local shadows the field: true gives 1 and false gives 0.5.
      var alpha = value ? 1 : this.alpha;
      foreach(var child in spriteChildren)
      {
        child.color = new Color(child.color.r, child.color.g, child.color.b, alpha);
      }

      foreach(var child in imageChildren)
      {
        child.color = new Color(child.color.r, child.color.g, child.color.b, alpha);
      }

      foreach(var child in textChildren)
      {
        child.color = new Color(child.color.r, child.color.g, child.color.b, alpha);
      }
    }
  }

  /// <summary>
  /// The offset is added, not assigned, so calling this twice with 5 shifts the order by 10. Image
  /// and Text children are not changed here.
  /// </summary>
  public void SetBaseSortingOrder(int order)
  {
    if (canvas != null)
    {
      canvas.sortingOrder += order;
    }

    foreach(var child in spriteChildren)
    {
      child.sortingOrder += order;
    }
  }

  public void SetColor(Color color)
  {
    foreach (var child in spriteChildren)
    {
      // Text children are left out of the tint.
      child.color = new Color(color.r, color.g, color.b, child.color.a);
    }

    foreach (var child in imageChildren)
    {
      child.color = new Color(color.r, color.g, color.b, child.color.a);
    }
  }
}
