// Stand-in for PolyNav's PolyNavObstacle: marks an area the map is told to keep agents out of (the straight-line stand-in agents do not steer round it).
using UnityEngine;

public class PolyNavObstacle : MonoBehaviour
{
}
