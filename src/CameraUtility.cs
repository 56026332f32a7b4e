using UnityEngine;

internal static class CameraUtility
{
    internal static Camera GetCamera()
    {
        return Camera.main;
    }

    /// <summary>
    /// The least screen x, y and z of the eight corners of the bounds.
    /// </summary>
    internal static Vector3 GetScreenMin(GameObject gameObject, Camera camera, Bounds bounds)
    {
        return GetScreenCorner(camera, bounds, false);
    }

    /// <summary>
    /// The greatest screen x, y and z of the eight corners of the bounds.
    /// </summary>
    internal static Vector3 GetScreenMax(GameObject gameObject, Camera camera, Bounds bounds)
    {
        return GetScreenCorner(camera, bounds, true);
    }

    /// <summary>
    /// An object with no renderer counts as rendered, so that polling it can find it seen.
    /// </summary>
    internal static bool IsRendered(GameObject gameObject)
    {
        Renderer renderer = gameObject.GetComponent<Renderer>();
        return renderer == null || renderer.isVisible;
    }

    private static Vector3 GetScreenCorner(Camera camera, Bounds bounds, bool greatest)
    {
        Vector3 retVal = camera.WorldToScreenPoint(bounds.min);
        for (int i = 1; i < 8; i++)
        {
            Vector3 corner = camera.WorldToScreenPoint(new Vector3(
                (i & 1) == 0 ? bounds.min.x : bounds.max.x,
                (i & 2) == 0 ? bounds.min.y : bounds.max.y,
                (i & 4) == 0 ? bounds.min.z : bounds.max.z));
            retVal = greatest ? Vector3.Max(retVal, corner) : Vector3.Min(retVal, corner);
        }

        return retVal;
    }
}
