/*
 * Flies the dragon along a smoothed path through the controller's waypoints while its PlayMaker
 * state is active. On entry it takes the waypoints, asking the controller to start a wander when
 * fewer than two exist, and shuffles them. From them it builds a dense point list: a straight run
 * toward each waypoint, an arc of radius 1 around it, and a final run toward x = ±10. A
 * speed-based DOTween follows the list, updates the gliding flag at each waypoint, and finishes
 * the action when killed; exiting the state kills the tween and ends the wander.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using DG.Tweening;
using UnityEngine;

public class CityDragonWanderBehaviour : CityDragonBehaviour
{
    private readonly List<Vector3> path = new List<Vector3>();
    private Vector3[] waypoints;
    private Vector3 velocity;
    private Vector3 facing;
    private double steeringAngle;
    private float speed;
    private float turningSpeed;

    public override void OnEnter()
    {
        if (Controller.waypoints.Count < 2)
        {
            Controller.StartWander();
        }

        // With a single waypoint the loop below is skipped and only the final run is built.
        if (Controller.waypoints.Count < 2)
        {
            waypoints = new[] { Controller.transform.localPosition }; // stay in place
            MoveBetweenWaypoints();
        }
        else
        {
            waypoints = Controller.waypoints.ToArray();
            RandomizeWaypoints();
            MoveBetweenWaypoints();
        }
    }

    public override void OnExit()
    {
        GOTransform.DOKill();
        Controller.EndWander();
    }

    private void RandomizeWaypoints()
    {
        waypoints.FisherYatesShuffle();
        waypoints.FisherYatesShuffle();
        waypoints.FisherYatesShuffle();

        // If the first waypoint is within 1.5 units, it is swapped with the second; the caller
        // guarantees at least two.
        if (Vector3.Distance(GOTransform.localPosition, waypoints[0]) < 1.5f)
        {
            var waypoint = waypoints[1];
            waypoints[1] = waypoints[0];
            waypoints[0] = waypoint;
        }
    }

    private float prevZ;

    private void MoveBetweenWaypoints()
    {
        var position = GOTransform.localPosition;

        path.Clear();

        prevZ = 0f;
        int point = 0;
        int wayPointLength = waypoints.Length;

        for (int i = 0; i < wayPointLength - 1; ++i)
        {
            var ctrl0 = waypoints[i];
            ctrl0.z = -Controller.flightAltitude + UnityEngine.Random.Range(-0.25f, 0.25f);
            var dir = ctrl0 - position;
            // The angle of approach minus 90 degrees, so the arc starts at the side of the
            // waypoint.
            float fromAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;

            var ctrl1 = waypoints[i + 1];
            // On the last loop pass the next waypoint's x is pushed to -10 or 10 by its sign.
            if (i == wayPointLength - 2)
            {
                ctrl1.x = ctrl1.x < 0 ? -10 : 10;
            }
            dir = ctrl1 - ctrl0;
            float toAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            // Keeps toAngle at or above fromAngle, so the arc sweeps counterclockwise; a 20% roll
            // adds one extra full loop.
            if (toAngle < fromAngle)
            {
                toAngle += 360;
            }

            if (UnityEngine.Random.Range(0f, 1f) < 0.2f)
            {
                toAngle += 360;
            }

            var fromDirection = ctrl0 + new Vector3(Mathf.Cos(fromAngle * Mathf.Deg2Rad), Mathf.Sin(fromAngle * Mathf.Deg2Rad), 0);
            dir = fromDirection - position;
            // About two points per unit, without either endpoint: 3.2 units gives increment 7 and
            // adds j = 1 to 5.
            var increment = (int)Math.Ceiling(dir.magnitude * 2);
            dir /= increment;
            for (int j = 1; j < increment - 1; j++)
            {
                path.Add(position + dir * j);
                point++;
            }

            // One segment per 22.5 degrees, at least 3; a 90-degree sweep gives 4 points, 30
            // degrees apart.
            var segments = (int)Math.Ceiling((toAngle - fromAngle) / 22.5f);
            segments = Math.Max(segments, 3);
            float angleStep = (toAngle - fromAngle) / (segments - 1);
            for (int j = 0; j < segments; j++)
            {
                float angle = fromAngle + j * angleStep;
                path.Add(ctrl0 + new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0));
                point++;
            }

            // The next leg starts from the last arc point; point counts the entries in path.
            position = path[point - 1];
        }

        int it = wayPointLength - 1;
        var last = waypoints[it];
        last.z = -Controller.flightAltitude + UnityEngine.Random.Range(-0.25f, 0.25f);
        last.x = last.x < 0 ? -10 : 10;

        var toDirection = last - position;
        // offset the vector by 180 degrees so they fly off screen
        var toAngle2 = Mathf.Atan2(toDirection.y, toDirection.x) * Mathf.Rad2Deg + 180;

        var outOfView = last + new Vector3(Mathf.Cos(toAngle2 * Mathf.Deg2Rad), Mathf.Sin(toAngle2 * Mathf.Deg2Rad), 0);

        // Final run in steps of about half a unit, stopping one step short of outOfView.
        toDirection = outOfView - position;
        var incr = (int)Math.Ceiling(toDirection.magnitude * 2);
        toDirection /= incr;
        for (int j = 1; j < incr; j++)
        {
            path.Add(position + toDirection * j);
            point++;
        }

        GOTransform.DOKill();
        try
        {
            // With SetSpeedBased, 1.25 is a speed in units per second rather than a duration; the
            // start is delayed by up to 0.5 seconds.
            TweenExtensions.Play(GOTransform
                .DOLocalPath(path.ToArray(), 1.25f, PathType.CatmullRom, PathMode.TopDown2D, 10)
                .SetLookAt(0.001f / waypoints.Length)
                .SetEase(Ease.Linear)
                .SetSpeedBased()
                .SetOptions(false, AxisConstraint.None, AxisConstraint.None)
                .SetDelay(UnityEngine.Random.Range(0f, 0.5f))
                .OnWaypointChange(OnWaypointChanged)
                .OnKill(Finish)
            );
        }
        catch (Exception)
        {
            // If setting up the tween throws, the action still finishes.
            Finish();
        }
    }

    public void OnWaypointChanged(int waypoint)
    {
        float newZ = Controller.transform.localPosition.z;
        float relativeZ = newZ - prevZ;

        // Gliding when prevZ is below 0 and z rose by more than 0.025; prevZ -1.0 to newZ -0.97
        // glides. The first waypoint never glides because prevZ starts at 0.
        bool gliding = prevZ < 0.0f && relativeZ > 0.025f;
        Controller.animator.SetBool("gliding", gliding);

        prevZ = newZ;
    }
}
