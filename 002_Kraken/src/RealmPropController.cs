/*
 * Pooled sprite object that shows one layout element as a prop or a decal. SetupProp and
 * SetupDecal differ only in which sorting helper they use before the shared Setup, which applies
 * scale, rotation and sprite. Destroy clears and hides the sprite before handing back to the base
 * pool logic.
 */
using UnityEngine;

public class RealmPropController : BasePoolableObject
{
  public SpriteRenderer spriteRenderer;
  public Transform propTransform;

  public void SetupProp(RealmLayoutElement[] elements, int i, Quaternion cameraAngle)
  {
    spriteRenderer.sortingOrder = RealmHelper.GetPropSortingOrder(elements, i);
    Setup(elements, i, cameraAngle);
  }

  public void SetupDecal(RealmLayoutElement[] elements, int i, Quaternion cameraAngle)
  {
    spriteRenderer.sortingOrder = RealmHelper.GetDecalSortingOrder(elements, i);
    Setup(elements, i, cameraAngle);
  }

  public void Setup(RealmLayoutElement[] elements, int i, Quaternion cameraAngle)
  {
    if (elements[i].HasScale)
    {
      // A scaled element gets uniform scale on all three axes.
      propTransform.localScale = new Vector3(elements[i].scale, elements[i].scale, elements[i].scale);
    }
    else
    {
      // Resetting matters because a pooled object would otherwise keep the scale from its previous
      // use.
      propTransform.localScale = Vector3.one;
    }

    if (elements[i].HasRotation)
    {
      // The element's rotation, in degrees about z, replaces cameraAngle entirely.
      propTransform.localRotation = Quaternion.Euler(0, 0, elements[i].rotation);
    }
    else
    {
      propTransform.localRotation = cameraAngle;
    }
    spriteRenderer.sprite = elements[i].sprite;
    spriteRenderer.enabled = true;
  }

  public override bool Destroy()
  {
    spriteRenderer.sprite = null;
    spriteRenderer.enabled = false;
    return base.Destroy();
  }

  public void SetVisible(bool visible)
  {
    // Only the renderer is toggled, and the assigned sprite is kept.
    spriteRenderer.enabled = visible;
  }
}
