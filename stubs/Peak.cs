// Stand-in for the game's gloom field: a sphere of gloom around its object.
using UnityEngine;

namespace Peak;

public class StatusFieldGloom : MonoBehaviour
{
    public float radius;

    public bool PointInField(Vector3 point) => Vector3.Distance(transform.position, point) <= radius;
}
