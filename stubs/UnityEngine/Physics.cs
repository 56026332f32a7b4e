// A stand-in for the Unity engine: the camera, and colliders as axis-aligned boxes set by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Orthographic along +z from its position, one world unit to one screen pixel.
    public class Camera : Component
    {
        /// <summary>
        /// Returns the first Camera in the scene whatever its tag, while Unity returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return GameObject.All<Camera>().FirstOrDefault(); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x, position.y, position.z - gameObject.transform.position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, position.y, gameObject.transform.position.z), new Vector3(0, 0, 1));
        }
    }

    public class Collider : Component
    {
        public Bounds bounds;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            bool hit = Physics.Enter(ray, bounds, out float distance) && distance <= maxDistance;
            hitInfo = hit ? new RaycastHit { collider = this, distance = distance } : default;
            return hit;
        }
    }

    // Its box has no depth: the host gives it a size of zero in z.
    public class Collider2D : Component
    {
        public Bounds bounds;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            // A box the ray starts inside is hit at distance 0 here, since Enter starts the entry
            // distance at 0, while Unity's Physics.Raycast does not report colliders the ray
            // begins inside.
            foreach (Collider collider in GameObject.All<Collider>())
            {
                if (collider.Raycast(ray, out RaycastHit hit, maxDistance) && (hitInfo.collider == null || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }

        // The distance along the ray at which it enters the box, by the slab method.
        internal static bool Enter(Ray ray, Bounds box, out float distance)
        {
            float near = 0, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis], direction = ray.direction[axis];
                if (direction == 0)
                {
                    if (origin < box.min[axis] || origin > box.max[axis]) far = -1;
                    continue;
                }
                float t1 = (box.min[axis] - origin) / direction, t2 = (box.max[axis] - origin) / direction;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }

    public static class Physics2D
    {
        public static RaycastHit2D GetRayIntersection(Ray ray)
        {
            return GetRayIntersectionAll(ray).FirstOrDefault();
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in GameObject.All<Collider2D>())
            {
                if (Physics.Enter(ray, collider.bounds, out float distance))
                {
                    hits.Add(new RaycastHit2D { collider = collider, distance = distance });
                }
            }
            return hits.OrderBy(hit => hit.distance).ToArray();
        }
    }
}
