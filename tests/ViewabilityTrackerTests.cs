using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's scene is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ViewabilityTrackerTests
{
    private readonly List<ClickEventArgs> clicks = new List<ClickEventArgs>();
    private int impressions;

    // A 1000 x 500 screen and a camera at z -10; the ads are 200 x 100 boxes at the centre.
    public ViewabilityTrackerTests()
    {
        Host.Reset();
        Screen.width = 1000;
        Screen.height = 500;
        new GameObject("camera").AddComponent<Camera>().gameObject.transform.position = new Vector3(0, 0, -10);
    }

    private static GameObject Box(float x, float y, float z, float width, float height, bool flat = false)
    {
        var box = new GameObject("box");
        var bounds = new Bounds(new Vector3(x, y, z), new Vector3(width, height, flat ? 0 : 2));
        if (flat)
        {
            box.AddComponent<Collider2D>().bounds = bounds;
        }
        else
        {
            box.AddComponent<Collider>().bounds = bounds;
        }
        return box;
    }

    private ViewabilityTracker Track(GameObject ad)
    {
        var tracker = ad.AddComponent<ViewabilityTracker>();
        tracker.Impressed += (sender, e) => impressions++;
        tracker.Clicked += (sender, e) => clicks.Add(e);
        tracker.Initialize("page-1");
        return tracker;
    }

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.RunFrame(0.02f);
        }
    }

    // A press, two frames, then a release.
    private static void Click(float pressX, float releaseX)
    {
        Input.mousePosition = new Vector3(pressX, 250, 0);
        Input.Press(0);
        Run(3);
        Input.mousePosition = new Vector3(releaseX, 250, 0);
        Input.Release(0);
        Run(1);
    }

    [Fact]
    public void Initialize_NeedsA3DOrA2DCollider()
    {
        Assert.Equal("page-1", Track(Box(500, 250, 0, 200, 100)).PageId);
        // A 2D ad's exposure is read from its Collider2D.
        Assert.Equal(0.04f, Track(Box(500, 250, 0, 200, 100, true)).CalculateExposure().ScreenCoverage, 4);
        Assert.Throws<InvalidOperationException>(() => Track(new GameObject("bare")));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)] // a 2D sprite, with no RectTransform
    [InlineData(true, true)] // a 2D element anchored to the screen's bottom left corner
    public void Impressions_RaisedOnEachPollUntilStopTracking(bool flat, bool anchored)
    {
        GameObject ad = Box(500, 250, 0, 200, 100, flat);
        if (anchored)
        {
            RectTransform rectTransform = ad.AddComponent<RectTransform>();
            rectTransform.position = new Vector3(500, 250, 0);
            rectTransform.anchoredPosition = new Vector2(500, 250);
            rectTransform.rect = new Rect(-100, -50, 200, 100);
        }
        ViewabilityTracker tracker = Track(ad);
        Run(23); // polls at 0, 0.1, 0.2, 0.3 and 0.4 s
        Assert.Equal(5, impressions);
        tracker.StopTracking();
        Run(25);
        Assert.Equal(5, impressions);
    }

    [Theory]
    [InlineData(-500, 200)] // off screen
    [InlineData(500, 8)] // under 1% of the screen's width
    public void Impressions_NoneOffScreenOrUnderOnePercent(float x, float width)
    {
        Track(Box(x, 250, 0, width, 100));
        Run(23);
        Assert.Equal(0, impressions);
    }

    [Fact]
    public void Visibility_PollsOnlyWhileRenderedUntilStopTracking()
    {
        GameObject ad = Box(500, 250, 0, 200, 100);
        Renderer renderer = ad.AddComponent<Renderer>();
        ViewabilityTracker tracker = Track(ad);
        Run(10);
        Assert.Equal(0, impressions);
        renderer.isVisible = true;
        Run(8); // two polls
        Assert.Equal(2, impressions);
        // Had becoming invisible not stopped the first polling, two would run now.
        renderer.isVisible = false;
        renderer.isVisible = true;
        Run(8);
        Assert.Equal(4, impressions);
        renderer.isVisible = false;
        tracker.StopTracking();
        renderer.isVisible = true;
        Run(8);
        Assert.Equal(4, impressions);
    }

    [Fact]
    public void Clicks_PressAndReleaseOnTheOpenAd()
    {
        Track(Box(500, 250, 0, 200, 100));
        Click(450, 460);
        ClickEventArgs click = Assert.Single(clicks);
        Assert.Equal(new Vector3(450, 250, 0), click.Previous.Position);
        Assert.Equal(new Vector3(460, 250, 0), click.Current.Position);
        Assert.Equal(Time.time * 1000, click.Current.Timestamp);
        Assert.Equal(60, click.Current.Timestamp - click.Previous.Timestamp, 2);
    }

    [Fact]
    public void Clicks_NoneUnlessPressAndReleaseLandOnTheOpenAd()
    {
        Track(Box(500, 250, 0, 200, 100));
        Box(575, 250, -5, 50, 100); // covers the ad's right quarter
        Click(450, 590);
        // The release on the cover cleared the press, so the next release on the ad is no click.
        Click(100, 450);
        Assert.Empty(clicks);
    }

    // A 3D ad is hit-tested in the world, a 2D one on the screen.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void HitResult_OpenCoveredAndMissed(bool flat)
    {
        ViewabilityTracker tracker = Track(Box(500, 250, 0, 200, 100, flat));
        Func<Vector3, HitResult> hitResult = flat ? tracker.GetScreenHitResult : tracker.GetWorldHitResult;
        Box(575, 250, -5, 50, 100);
        Box(425, 250, -5, 50, 100, true);
        Box(500, 280, 5, 20, 20, !flat); // behind the ad
        Assert.Equal(HitResult.UnobstructedHit, hitResult(new Vector3(500, 250, 0)));
        Assert.Equal(HitResult.UnobstructedHit, hitResult(new Vector3(500, 280, 0)));
        Assert.Equal(HitResult.ObstructedHit, hitResult(new Vector3(590, 250, 0)));
        Assert.Equal(HitResult.ObstructedHit, hitResult(new Vector3(410, 250, 0)));
        Assert.Equal(HitResult.Miss, hitResult(new Vector3(100, 100, 0)));
    }

    [Fact]
    public void GetScreenHitResult_FallsBackToTheCanvas()
    {
        var canvas = new GameObject("canvas");
        canvas.AddComponent<GraphicRaycaster>();
        var banner = new GameObject("banner");
        GameObject ad = Box(500, 250, 0, 200, 100, true);
        // The ad lies on the banner's left half, one level further below the canvas.
        foreach (GameObject element in new[] { banner, ad })
        {
            RectTransform rectTransform = element.AddComponent<RectTransform>();
            rectTransform.parent = element == ad ? banner.transform : canvas.transform;
            rectTransform.position = new Vector3(element == ad ? 250 : 300, 100, 0);
            rectTransform.rect = new Rect(-50, -50, 100, 100);
        }
        ViewabilityTracker tracker = Track(ad);
        Assert.Equal(HitResult.Miss, tracker.GetScreenHitResult(new Vector3(250, 100, 0)));
        new GameObject("events").AddComponent<EventSystem>();
        Assert.Equal(HitResult.UnobstructedHit, tracker.GetScreenHitResult(new Vector3(250, 100, 0)));
        Assert.Equal(HitResult.ObstructedHit, tracker.GetScreenHitResult(new Vector3(330, 100, 0)));
        // A cover made later is drawn over the ad's left part.
        RectTransform cover = new GameObject("cover").AddComponent<RectTransform>();
        cover.parent = canvas.transform;
        cover.position = new Vector3(190, 100, 0);
        cover.rect = new Rect(-50, -50, 100, 100);
        Assert.Equal(HitResult.ObstructedHit, tracker.GetScreenHitResult(new Vector3(220, 100, 0)));
        Assert.Equal(HitResult.UnobstructedHit, tracker.GetScreenHitResult(new Vector3(250, 100, 0)));
    }

    [Fact]
    public void CalculateExposure_CoverageAndVisibleRatio()
    {
        ViewabilityTracker tracker = Track(Box(500, 250, 0, 200, 100));
        Assert.Equal(0.04f, tracker.CalculateExposure().ScreenCoverage, 4);
        Assert.Equal(1f, tracker.CalculateExposure().VisibleRatio);
        Box(550, 250, -5, 100, 100); // covers the right half
        Assert.Equal(0.5f, tracker.CalculateExposure().VisibleRatio);
        // Half off screen: the bounds are clamped to the screen.
        Assert.Equal(0.02f, Track(Box(0, 250, 0, 200, 100)).CalculateExposure().ScreenCoverage, 4);
        Assert.Equal(0f, Track(Box(500, 450, 0, 4, 100)).CalculateExposure().VisibleRatio);
    }

    [Fact]
    public void FrameRate_NearFiftyForSteadyFrames()
    {
        ViewabilityTracker tracker = Track(Box(500, 250, 0, 200, 100));
        Run(1); // the average starts at zero and takes a tenth of each frame's time
        Assert.Equal(500f, tracker.FrameRate, 1);
        Run(99);
        Assert.InRange(tracker.FrameRate, 49.9f, 50.1f);
    }
}
