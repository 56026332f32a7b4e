// A stand-in for the Unity engine: vectors, rectangles, boxes, rays and the camera's frustum.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>
        /// Any index other than 0 or 1 returns z here, while Unity throws for an index outside 0 to
        /// 2.
        /// </summary>
        public float this[int axis] { get { return axis == 0 ? x : axis == 1 ? y : z; } }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
        public override string ToString() { return $"({x}, {y}, {z})"; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public Vector2 size { get { return new Vector2(width, height); } }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }

        public bool Overlaps(Rect other)
        {
            return other.x < x + width && x < other.x + other.width && other.y < y + height && y < other.y + other.height;
        }
    }

    public struct Bounds
    {
        public Vector3 min, max;

        public Bounds(Vector3 center, Vector3 size)
        {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    // The points p with normal . p + distance >= 0 are on the plane's inner side.
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        /// <summary>
        /// Unlike Unity's constructor, this keeps the normal as given without normalizing it.
        /// </summary>
        public Plane(Vector3 inNormal, float d) { normal = inNormal; distance = d; }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // Gives five planes built from the screen size and the camera's z, with no far plane,
            // while Unity returns six.
            return new[]
            {
                new Plane(new Vector3(1, 0, 0), 0), new Plane(new Vector3(-1, 0, 0), Screen.width),
                new Plane(new Vector3(0, 1, 0), 0), new Plane(new Vector3(0, -1, 0), Screen.height),
                new Plane(new Vector3(0, 0, 1), -camera.gameObject.transform.position.z),
            };
        }

        // The box is outside when its corner farthest along a plane's normal is outside that plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                float reach = plane.distance;
                for (int axis = 0; axis < 3; axis++)
                {
                    reach += plane.normal[axis] * (plane.normal[axis] >= 0 ? bounds.max[axis] : bounds.min[axis]);
                }
                if (reach < 0) return false;
            }
            return true;
        }
    }
}
