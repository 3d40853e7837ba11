/*
 * Builds two columns of border-wall instances, left and right, each numberOfBorderWalls high, as
 * children of this object. Each wall is layered by this building's transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class BorderWallsController : MonoBehaviour
{
  public GameObject borderWallPrefab;
  public int numberOfBorderWalls;
  public float xPosLeft;
  public float xPosRight;
  public float yPos;
  public float yOffset;

  public void SetupBorderWalls()
  {
    var sortingOrder = KrakenUtility.BuildingTransformToSortingOrder(gameObject.transform);
    for (int i = 0; i < numberOfBorderWalls; ++i)
    {
      // Both walls in a row share a height. With yPos 2, yOffset 1.5 and i = 2, y is 5 and the
      // names are BorderWall_left_3 and BorderWall_right_3.
      InstantiateBorderWall(new Vector3(xPosLeft, yPos + (yOffset * i), 0f), "BorderWall_left_" + (i+1), sortingOrder);
      InstantiateBorderWall(new Vector3(xPosRight, yPos + (yOffset * i), 0f), "BorderWall_right_" + (i+1), sortingOrder);
    }
  }

  private void InstantiateBorderWall(Vector3 position, string name, int sortingOrder)
  {
    var turretGameObject = Instantiate(borderWallPrefab, position, Quaternion.identity) as GameObject;
    turretGameObject.name = name;
    // With worldPositionStays false, the spawn position ends up local to this object.
    turretGameObject.transform.SetParent(transform, false);

    var sprite = turretGameObject.GetComponentInChildren<SpriteRenderer>();
    // The building's order is added to the prefab's own sorting order, so the prefab's layering
    // relative to its siblings is kept.
    sprite.sortingOrder += sortingOrder;
  }
}
