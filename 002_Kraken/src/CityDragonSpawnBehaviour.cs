/*
 * PlayMaker state action that hides the dragon when despawn is set; otherwise it places the dragon
 * just outside one side of the city camera's view on a flight plane and shows it. It finishes at
 * once in both cases.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class CityDragonSpawnBehaviour : CityDragonBehaviour
{
    public FsmBool despawn;

    public override void OnEnter()
    {
        if (!despawn.IsNone && despawn.Value)
        {
            Controller.SetVisible(false);
        }
        else
        {
            // A viewport x of -0.5 or 1.5 is half a screen left or right of the view, and xSign
            // also sets the direction of the world offset below.
            float xSign = UnityEngine.Random.Range(0.0f, 1f) > 0.5f ? -0.5f : 1.5f;
            float ySign = UnityEngine.Random.Range(0.1f, 0.5f);
            Camera worldCameraMain = SingletonBehaviour<NavigationController>.Instance.cityCameraController.cityCamera;
            Ray worldRay = worldCameraMain.ViewportPointToRay(new Vector3(xSign, ySign, 1.0f));
            // Plane at z = -2 with normal -z; if the ray misses it, x falls back to xSign * 4,
            // which is -2 or 6.
            var worldPlane = new Plane(new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -2f));
            float distance = 0.0f;
            if (worldPlane.Raycast(worldRay, out distance))
            {
                var worldPoint = worldRay.GetPoint(distance);
                var worldOffsetX = UnityEngine.Random.Range(0.5f, 1f);
                var worldOffsetY = UnityEngine.Random.Range(-1f, 1f);
                worldPoint.x += worldOffsetX * xSign;
                worldPoint.y += worldOffsetY;
                GOTransform.position = worldPoint;
            }
            else
            {
                GOTransform.position = new Vector3(xSign * 4, 0f, -2f);
            }

            Controller.SetVisible(true);
        }

        Finish();
    }
}
