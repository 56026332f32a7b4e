/*
 * Tracks whether a game object with a 3D or 2D collider is visible to the main camera, and whether
 * the left mouse button clicks it with nothing in front. Initialize checks for a collider, stores
 * the id and starts a repeating 0.1-second poll. Unity's visibility callbacks cancel and restart
 * that poll, and each poll that finds the object visible raises Impressed. Update smooths frame
 * time into FrameRate and pairs an unobstructed press with an unobstructed release to raise
 * Clicked. CalculateExposure samples points inside the collider's clamped screen bounds through
 * the same hit tests, and reports what share of the screen those bounds cover.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Hidden from the component menu and inspector, with at most one per object; it needs a Collider
/// or Collider2D before Initialize is called.
/// </summary>
[AddComponentMenu("")]
[DisallowMultipleComponent]
[HideInInspector]
internal sealed class ViewabilityTracker : MonoBehaviour
{
    private const float UpdateInterval = 0.1f; // seconds
    /// <summary>
    /// Pixel spacing used only to count samples across the clamped screen bounds in
    /// CalculateExposure.
    /// </summary>
    private const int ScanStep = 5; // pixels
    private float frameRate;
    /// <summary>
    /// Exponential moving average of Time.deltaTime; Start sets it to 0, so FrameRate reads high
    /// for the first frames.
    /// </summary>
    private float smoothedDeltaTime;
    /// <summary>
    /// Set by StopTracking; it blocks restarts from OnBecameVisible and impressions from a poll
    /// that is already scheduled.
    /// </summary>
    private bool stopped;
    /// <summary>
    /// The press that began the current click, passed to Clicked as Previous.
    /// </summary>
    private ClickRecord lastMouseDown;
    private string pageId;
    /// <summary>
    /// True when the object has a Collider2D but no 3D Collider; it selects the screen (2D) or
    /// world (3D) hit tests and bounds.
    /// </summary>
    private bool is2D;
    /// <summary>
    /// True only between a press that hit this object unobstructed and the next release.
    /// </summary>
    private bool pressed;
    /// <summary>
    /// Raised on every poll that finds the object visible, so about ten times a second while it
    /// stays visible, not just once.
    /// </summary>
    internal event EventHandler<EventArgs> Impressed;
    internal event EventHandler<ClickEventArgs> Clicked;

    internal float FrameRate
    {
        get
        {
            return frameRate;
        }
    }

    internal string PageId
    {
        get
        {
            return pageId;
        }
    }

    public void Start()
    {
        smoothedDeltaTime = 0;
        stopped = false;
    }

    /// <summary>
    /// Throws unless a Collider or Collider2D is present, and a 3D Collider wins when both exist.
    /// With no Renderer, OnBecameVisible never fires, so polling starts at once and runs regardless
    /// of visibility. With a Renderer, polling starts now only if the object is already visible,
    /// and otherwise waits for OnBecameVisible.
    /// </summary>
    public void Initialize(string unitId)
    {
        if (GetComponent<Collider>() == null)
        {
            if (GetComponent<Collider2D>() == null)
            {
                throw new InvalidOperationException("4BB9B43CD109BB0454CF3E9DB8A950ED2C8B844E1D97D57ECD2484FA427274DF5A18606F60E88F8DE10FF9401B75F43A");
            }

            is2D = true;
        }
        pageId = unitId;
        Renderer renderer = GetComponent<Renderer>();
        if (renderer == null)
        {
            InvokeRepeating("FA910520E593FF34CA4F6CB859A3F2B71894125A018814EE980A64E959649555", 0, UpdateInterval);
            return;
        }

        if (renderer.isVisible)
        {
            InvokeRepeating("FA910520E593FF34CA4F6CB859A3F2B71894125A018814EE980A64E959649555", 0, UpdateInterval);
        }
    }

    public void Update()
    {

        // Moves the average 10% toward this frame's delta. From 0, a 0.016 s frame gives 0.0016
        // and a FrameRate of 625; later frames bring it toward 0.016, about 62.5.
        smoothedDeltaTime += (Time.deltaTime - smoothedDeltaTime) * UpdateInterval;
        frameRate = 1.0f / smoothedDeltaTime;

        if (Input.GetMouseButtonDown(0))
        {
            // A press counts only if this object is hit with nothing in front of it.
            HitResult downHitResult = is2D
                                          ? GetScreenHitResult(Input.mousePosition)
                                          : GetWorldHitResult(Input.mousePosition);
            if (downHitResult == HitResult.UnobstructedHit)
            {
                pressed = true;

                var mouseDownRecord = new ClickRecord();
                mouseDownRecord.Position = Input.mousePosition;
                // Timestamps are milliseconds of game time.
                mouseDownRecord.Timestamp = Time.time * 1000;
                lastMouseDown = mouseDownRecord;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            HitResult upHitResult = is2D
                                        ? GetScreenHitResult(Input.mousePosition)
                                        : GetWorldHitResult(Input.mousePosition);
            // Both ends must land on this object unobstructed; the release position need not match
            // the press position.
            if (pressed && upHitResult == HitResult.UnobstructedHit)
            {
                var mouseUpRecord = new ClickRecord();
                mouseUpRecord.Position = Input.mousePosition;
                mouseUpRecord.Timestamp = Time.time * 1000;
                RaiseClicked(lastMouseDown, mouseUpRecord);
            }

            // Any release clears the press, whether or not it produced a click.
            pressed = false;
        }
    }

    public void OnDestroy()
    {
        CancelInvoke();
    }

    public void OnBecameVisible()
    {
        // Once StopTracking has run, becoming visible again does not resume polling.
        if (!stopped)
        {
            InvokeRepeating("FA910520E593FF34CA4F6CB859A3F2B71894125A018814EE980A64E959649555", 0, UpdateInterval);
        }
    }

    public void OnBecameInvisible()
    {
        // Polling pauses while no camera renders the object; OnBecameVisible resumes it.
        CancelInvoke();
    }

    public void StopTracking()
    {
        CancelInvoke();
        stopped = true;
    }

    /// <summary>
    /// Returns a fresh ExposureResult with nothing computed if the object is gone or has neither
    /// collider type. VisibleRatio is the share of counted samples that hit this object
    /// unobstructed. ScreenCoverage is the clamped bounds area over the screen area. On a 1920x1080
    /// screen, bounds clamped to left 100, right 300, top 50 and bottom 150 give sample counts of
    /// 40 by 20, and a coverage of 200*100/2073600, about 0.0096.
    /// </summary>
    internal ExposureResult CalculateExposure()
    {
        var retVal = new ExposureResult();
        if (gameObject == null)
        {
            return retVal;
        }

        retVal.ScreenCoverage = 0;
        Camera camera = CameraUtility.GetCamera();
        if (gameObject.GetComponent<Collider>() != null || gameObject.GetComponent<Collider2D>() != null)
        {
            Bounds bounds = is2D
                       ? gameObject.GetComponent<Collider2D>().bounds
                       : gameObject.GetComponent<Collider>().bounds;

            Vector3 min = CameraUtility.GetScreenMin(gameObject, camera, bounds);
            Vector3 max = CameraUtility.GetScreenMax(gameObject, camera, bounds);

            // Clamping keeps off-screen parts out. If the object lies wholly past one edge, right
            // minus left goes negative, and both the sample counts and the area fall to 0.
            float left = Math.Max(0, min.x);
            float right = Math.Min(Screen.width, max.x);
            float top = Math.Max(0, min.y);
            float bottom = Math.Min(Screen.height, max.y);

            var horizontalScanPoints = (int)((right - left) / ScanStep);
            var verticalScanPoints = (int)((bottom - top) / ScanStep);

            if (horizontalScanPoints > 0 && verticalScanPoints > 0)
            {
                retVal.VisibleRatio = !is2D
                                          ? ScanWorldPoints(left, right, top, bottom, horizontalScanPoints, verticalScanPoints)
                                          : ScanScreenPoints(left, right, top, bottom, horizontalScanPoints, verticalScanPoints);
            }
            else
            {
                retVal.VisibleRatio = 0;
            }

            float visibleArea = 0;
            float visibleWidth = right - left;
            if (visibleWidth >= 0)
            {
                float visibleHeight = bottom - top;
                if (visibleHeight >= 0)
                {
                    visibleArea = visibleWidth * visibleHeight;
                }
            }

            retVal.ScreenCoverage = visibleArea / (Screen.width * Screen.height);
            return retVal;
        }

        return retVal;
    }

    public HitResult GetScreenHitResult(Vector3 position)
    {
        // Checks the first 2D collider on the ray. If it is ours, any 3D collider at the same or a
        // shorter distance counts as covering it.
        Ray ray = CameraUtility.GetCamera().ScreenPointToRay(position);

        // Check if we hit our own 2D collider.
        RaycastHit2D hit = Physics2D.GetRayIntersection(ray);
        if (hit.collider != null && hit.collider == GetComponent<Collider2D>())
        {
            // Check whether a 3D collider is rendered in front of us.
            RaycastHit raycastHit;
            bool obstructed = Physics.Raycast(ray, out raycastHit, Mathf.Infinity)
                              && hit.distance >= raycastHit.distance;
            if (obstructed)
            {
                return HitResult.ObstructedHit;
            }

            return HitResult.UnobstructedHit;
        }

        // If our collider lies further along the ray behind another 2D collider, the point is
        // obstructed rather than a miss.
        RaycastHit2D[] intersections = Physics2D.GetRayIntersectionAll(ray);
        foreach (RaycastHit2D intersection in intersections)
        {
            if (intersection.collider == GetComponent<Collider2D>())
            {
                return HitResult.ObstructedHit;
            }
        }

        // The UI canvas decides only when our 2D collider is nowhere on the ray.
        return GetCanvasHitResult(position);
    }

    private HitResult GetCanvasHitResult(Vector3 position)
    {
        // Check if we hit a canvas element.
        GraphicRaycaster raycaster = GetComponentInParent<GraphicRaycaster>();
        EventSystem eventSystem = EventSystem.current;
        // Without a GraphicRaycaster above this object or an active EventSystem there is nothing
        // to test, so the point is a miss.
        if (raycaster == null || eventSystem == null)
        {
            return HitResult.Miss;
        }

        var pointerData = new PointerEventData(eventSystem);
        pointerData.position = position;
        var results = new List<RaycastResult>();
        raycaster.Raycast(pointerData, results);

        // The highest depth among the results is the topmost element.
        var depth = int.MinValue;
        // With no results this stays null, which is not this object, so an empty canvas raycast
        // counts as obstructed rather than a miss.
        GameObject topResultGameObject = null;
        foreach (RaycastResult raycastResult in results)
        {
            if (raycastResult.depth > depth)
            {
                depth = raycastResult.depth;
                topResultGameObject = raycastResult.gameObject;
            }
        }

        // A hit on this object counts as unobstructed only when no element lies over it.
        return topResultGameObject == gameObject ? HitResult.UnobstructedHit : HitResult.ObstructedHit;
    }

    private float ScanScreenPoints(float left, float right, float top, float bottom, int horizontalScanPoints,
        int verticalScanPoints)
    {
        // For example, 30 unobstructed samples, 10 obstructed samples and 5 misses give 30 / 40 =
        // 0.75.
        float visiblePoints = 0.0f;
        float totalPointsScanned = 0.0f;
        for (float x = left; x <= right; x += horizontalScanPoints)
        {
            for (float y = top; y <= bottom; y += verticalScanPoints)
            {
                HitResult hitResult = GetScreenHitResult(new Vector3(x, y, 0));
                if (hitResult == HitResult.UnobstructedHit)
                {
                    ++totalPointsScanned;
                    ++visiblePoints;
                }
                else if (hitResult == HitResult.ObstructedHit)
                {
                    ++totalPointsScanned;
                }
            }
        }

        // Misses are excluded from both counts, so the ratio is visible over obstructed plus
        // visible; if every sample misses, it is 0.
        return totalPointsScanned > 0 ? visiblePoints / totalPointsScanned : 0;
    }

    public HitResult GetWorldHitResult(Vector3 position)
    {
        Ray ray = CameraUtility.GetCamera().ScreenPointToRay(position);

        RaycastHit raycastHit;
        // The nearest 3D collider decides. Any other collider in front makes the point obstructed.
        // If the nearest one is ours, a 2D collider at the same or a shorter distance hides it.
        if (Physics.Raycast(ray, out raycastHit, Mathf.Infinity))
        {
            RaycastHit2D raycastHit2D = Physics2D.GetRayIntersection(ray);
            var hit2D = raycastHit2D.collider != null && raycastHit2D.distance <= raycastHit.distance;

            if (raycastHit.collider == GetComponent<Collider>())
            {
                if (hit2D)
                {
                    // 2D collider closer.
                    return HitResult.ObstructedHit;
                }

                return HitResult.UnobstructedHit;
            }

            return HitResult.ObstructedHit;
        }

        // When the scene-wide raycast reports nothing, the ray is tested against this collider
        // alone, and a hit there counts as unobstructed. This line requires a 3D Collider, which
        // exists whenever is2D is false.
        if (gameObject.GetComponent<Collider>().Raycast(ray, out raycastHit, Mathf.Infinity))
        {
            return HitResult.UnobstructedHit;
        }

        return GetCanvasHitResult(position);
    }

    private float ScanWorldPoints(float left, float right, float top, float bottom, int horizontalScanPoints,
        int verticalScanPoints)
    {
        float visiblePoints = 0.0f;
        float totalPointsScanned = 0.0f;
        for (float x = left; x <= right; x += horizontalScanPoints)
        {
            for (float y = top; y <= bottom; y += verticalScanPoints)
            {
                HitResult hitResult = GetWorldHitResult(new Vector3(x, y, 0));
                if (hitResult == HitResult.ObstructedHit)
                {
                    ++totalPointsScanned;
                }
                else if (hitResult == HitResult.UnobstructedHit)
                {
                    ++totalPointsScanned;
                    ++visiblePoints;
                }
            }
        }

        // Same counting rule as the screen scan: misses count toward neither total, and all misses
        // give 0.
        return totalPointsScanned > 0 ? visiblePoints / totalPointsScanned : 0;
    }

    /// <summary>
    /// Called only for 2D objects, as the last check in IsVisible.
    /// </summary>
    private bool IsOnScreen()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        // A sprite has no RectTransform; its collider's bounds already placed it on the screen.
        if (rectTransform == null)
        {
            return true;
        }

        var canvasRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);

        // The rect's local size times the lossy scale gives its width and height in screen pixels.
        Vector2 componentSize = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
        // The y value is flipped from a bottom-up screen origin to a top-down rect origin before
        // the overlap test; the position already holds the anchored offset.
        var componentRect = new Rect(
            rectTransform.position.x,
            Screen.height - rectTransform.position.y,
            componentSize.x,
            componentSize.y);
        // Any overlap with the screen rectangle, however small, counts as on screen.
        return canvasRect.Overlaps(componentRect);
    }

    /// <summary>
    /// Every check must pass. After clamping, more than 1% of the screen width and height must be
    /// visible, which means over 19.2 pixels wide on a 1920-pixel screen. The bounds must also
    /// touch the camera frustum, CameraUtility.IsRendered must return true, and 2D objects must
    /// pass IsOnScreen.
    /// </summary>
    private bool IsVisible()
    {
        Camera camera = CameraUtility.GetCamera();
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);

        // Find the inner bounding box of the game object.
        Bounds bounds = !is2D
                            ? GetComponent<Collider>().bounds
                            : GetComponent<Collider2D>().bounds;

        Vector3 min = CameraUtility.GetScreenMin(gameObject, camera, bounds);
        Vector3 max = CameraUtility.GetScreenMax(gameObject, camera, bounds);

        // Restrict points to view/screen.
        float visibleWidth = Math.Min(Screen.width, max.x) - Math.Max(0, min.x);
        float visibleHeight = Math.Min(Screen.height, max.y) - Math.Max(0, min.y);

        if (visibleWidth > 0.01f * Screen.width &&
            visibleHeight > 0.01f * Screen.height &&
            GeometryUtility.TestPlanesAABB(planes, bounds) && CameraUtility.IsRendered(gameObject) &&
            (!is2D || IsOnScreen()))
        {
            return true;
        }

        return false;
    }

    // InvokeRepeating polls through this method by name.
    private void FA910520E593FF34CA4F6CB859A3F2B71894125A018814EE980A64E959649555()
    {
        CheckForImpression();
    }

    private void CheckForImpression()
    {
        // A stopped tracker raises nothing, even if a poll is still pending.
        if (!stopped && IsVisible())
        {
            Impressed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Previous is the press of the same click, and Current is the release.
    /// </summary>
    private void RaiseClicked(ClickRecord previousEvent, ClickRecord newEvent)
    {
        var eventArgs = new ClickEventArgs();
        eventArgs.Current = newEvent;
        eventArgs.Previous = previousEvent;

        Clicked(this, eventArgs);
    }
}
