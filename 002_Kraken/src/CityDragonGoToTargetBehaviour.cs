/*
 * PlayMaker action that flies a dragon toward the land it is attacking and stops short of it. The
 * target is the land's building location, or the land itself, at depth -combatAltitude. The action
 * can first place the dragon at a point just outside the camera view. It then tweens the dragon
 * along a one-point linear path at a fixed speed, facing along the path, and finishes when the
 * tween completes. If the land can't be found, the action finishes immediately.
 */
using UnityEngine;
using DG.Tweening;
using HutongGames.PlayMaker;

public class CityDragonGoToTargetBehaviour : CityDragonBehaviour
{
#pragma warning disable 649

    public FsmBool spawnOffscreen;
    public FsmFloat travelSpeed;

    public FsmFloat startingAngle;
    public FsmFloat angleIncrement;

    public FsmFloat distanceToTarget;
    public FsmFloat distanceToTargetVariance;

#pragma warning restore 649

    public override void OnEnter()
    {
        int landId = Controller.targetLandId;
        CityLayoutLandController LandController = SingletonBehaviour<CityLayoutController>.Instance.GetLandController(landId);
        if (LandController != null)
        {
            Vector3 targetLocalPosition = (LandController.buildingLocation != null)
                ? LandController.buildingLocation.position
                : LandController.transform.position;

            // z becomes the flight depth; x and y keep the land's position.
            targetLocalPosition.z = -Controller.combatAltitude;

            if (spawnOffscreen.Value)
            {
                // For targets at or left of x = 0, the angle below is mirrored to 180 minus
                // itself, so the dragon enters from the other side.
                bool isWestToEast = (targetLocalPosition.x <= 0);

                // Each combat index spreads dragons by angleIncrement degrees; for example, start
                // 10, increment 15 and index 2 give 40, or 140 when mirrored.
                float fluctuatedIncrement = startingAngle.Value + angleIncrement.Value * Controller.combatIndex;
                if (isWestToEast)
                {
                    fluctuatedIncrement = 180 - fluctuatedIncrement;
                }

                // Rotates a radius-0.55 vector about the view axis and adds (0.5, 0.5), giving a
                // viewport point on a circle around the screen centre just beyond its half-extent;
                // angle 0 gives (1.05, 0.5), just past the right edge.
                Vector3 targetPosition = Quaternion.AngleAxis(fluctuatedIncrement, Vector3.forward) * (Vector3.right * 0.55f) + Vector3.right * 0.5f + Vector3.up * 0.5f;

                Camera camera = SingletonBehaviour<NavigationController>.Instance.cityCameraController.cityCamera;
                Ray cameraRay = camera.ViewportPointToRay(targetPosition);

                // The ray is intersected with the plane z = target depth, so the spawn point
                // shares the target's flight depth.
                Plane cameraPlane = new Plane(Vector3.back, new Vector3(0, 0, targetLocalPosition.z));

                float distanceFromCamera;
                Vector3 startingPosition;

                if (cameraPlane.Raycast(cameraRay, out distanceFromCamera))
                {
                    startingPosition = cameraRay.GetPoint(distanceFromCamera);
                }
                else
                {
                    // fallback. should never happen since the ray should always hit the plane
                    int xFluctuation = (isWestToEast ? -4 : 4);
                    startingPosition = new Vector3(xFluctuation, Controller.combatIndex - 3, targetLocalPosition.z);
                }

                GOTransform.localPosition = startingPosition;
            }

            Vector3 rawDelta = (targetLocalPosition - GOTransform.localPosition);
            float rawDistance = rawDelta.magnitude;

            // The stop distance is distanceToTarget plus a uniform random offset within
            // ±distanceToTargetVariance.
            float distance = distanceToTarget.Value + Random.Range(-distanceToTargetVariance.Value, distanceToTargetVariance.Value);

            // Moves along the straight line toward the target and stops the chosen distance short
            // of it; for example, 10 units away with distance 2, the waypoint lies 8 units along.
            Vector3 destinationWaypoint = GOTransform.localPosition + rawDelta / rawDistance * (rawDistance - distance);

            // With SetSpeedBased, travelSpeed is in units per second rather than a duration;
            // Finish runs on completion, so the FSM advances only after arrival.
            GOTransform.DOPath(new Vector3[] { destinationWaypoint }, travelSpeed.Value, PathType.Linear)
                .SetSpeedBased(true)
                .SetLookAt(0.001f)
                .OnComplete(Finish);
        }
        else
        {
            Finish();
        }
    }
}
