// Stand-in for Unity's physics queries: rays, sphere sweeps and overlaps against the axis-aligned
// BoxColliders of active objects. Masks and triggers are not modelled; every enabled box counts.
using System.Collections.Generic;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public struct RaycastHit
{
    public Vector3 point;
    public Vector3 normal;
    public float distance;
}

public class BoxCollider : Behaviour
{
    public Vector3 center;
    public Vector3 size = new Vector3(1f, 1f, 1f);
}

public static class Physics
{
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
                               QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        return Sweep(origin, 0f, direction, maxDistance, out _);
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
                               QueryTriggerInteraction queryTriggerInteraction)
    {
        return Sweep(origin, 0f, direction, maxDistance, out hitInfo);
    }

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
                                  int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        return Sweep(origin, radius, direction, maxDistance, out hitInfo);
    }

    public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        return CheckCapsule(position, position, radius, layerMask, queryTriggerInteraction);
    }

    public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        foreach (BoxCollider box in Boxes())
            if (Least(box, start, end, out _) < radius) return true;
        return false;
    }

    // the nearest box that a sphere of this radius (0 for a ray) touches on its way; a box it starts in is not hit
    private static bool Sweep(Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hit)
    {
        hit = default;
        bool any = false;
        Vector3 end = origin + direction.normalized * maxDistance;
        foreach (BoxCollider box in Boxes())
        {
            float touch;
            if (Gap(box, origin) <= radius || Least(box, origin, end, out touch) > radius) continue;
            // the gap only falls on the way to its least value, so halving finds the first touch
            float before = 0f;
            for (int i = 0; i < 60; i++)
            {
                float m = (before + touch) / 2f;
                if (Gap(box, At(origin, end, m)) > radius) before = m; else touch = m;
            }
            if (any && touch * maxDistance >= hit.distance) continue;
            Vector3 outside = At(origin, end, before);
            hit.point = Closest(box, At(origin, end, touch));
            hit.normal = Face(outside - Closest(box, outside));
            hit.distance = touch * maxDistance;
            any = true;
        }
        return any;
    }

    // the least gap between a box and the segment from a to b, and where along it: the gap is convex along a line
    private static float Least(BoxCollider box, Vector3 a, Vector3 b, out float at)
    {
        float lo = 0f, hi = 1f;
        for (int i = 0; i < 60; i++)
        {
            float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
            if (Gap(box, At(a, b, m1)) < Gap(box, At(a, b, m2))) hi = m2; else lo = m1;
        }
        at = lo;
        return Gap(box, At(a, b, lo));
    }

    private static Vector3 At(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

    private static float Gap(BoxCollider box, Vector3 p) => Vector3.Distance(p, Closest(box, p));

    private static Vector3 Closest(BoxCollider box, Vector3 p)
    {
        Vector3 c = box.transform.position + box.center;
        Vector3 h = box.size * 0.5f;
        return new Vector3(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y), Mathf.Clamp(p.z, c.z - h.z, c.z + h.z));
    }

    // the normal of the face that an offset from the box points out of
    private static Vector3 Face(Vector3 v)
    {
        float ax = Mathf.Abs(v.x), ay = Mathf.Abs(v.y), az = Mathf.Abs(v.z);
        if (ax >= ay && ax >= az) return new Vector3(v.x > 0f ? 1f : -1f, 0f, 0f);
        if (ay >= az) return new Vector3(0f, v.y > 0f ? 1f : -1f, 0f);
        return new Vector3(0f, 0f, v.z > 0f ? 1f : -1f);
    }

    private static List<BoxCollider> Boxes()
    {
        List<BoxCollider> boxes = new List<BoxCollider>();
        foreach (BoxCollider box in Object.FindObjectsByType<BoxCollider>(FindObjectsSortMode.None))
            if (box.enabled) boxes.Add(box);
        return boxes;
    }
}
