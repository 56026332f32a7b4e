// The host's part: lays out a scene on the engine stand-in, adds the tracker, runs frames and
// prints what the tracker reports.
using System;
using UnityEngine;

Screen.width = 800;
Screen.height = 600;
new GameObject("camera").AddComponent<Camera>().gameObject.transform.position = new Vector3(0, 0, -10);

var ad = new GameObject("ad");
ad.AddComponent<Collider>().bounds = new Bounds(new Vector3(400, 300, 0), new Vector3(200, 100, 10));
ad.AddComponent<Renderer>().isVisible = true;
// A box in front of the ad's right quarter.
new GameObject("cover").AddComponent<Collider>().bounds = new Bounds(new Vector3(475, 300, -7), new Vector3(50, 100, 2));

var tracker = ad.AddComponent<ViewabilityTracker>();
int impressions = 0;
tracker.Impressed += (sender, e) => impressions++;
tracker.Clicked += (sender, e) => Console.WriteLine(
    $"clicked: pressed at {e.Previous.Position}, {e.Previous.Timestamp} ms; released at {e.Current.Position}, {e.Current.Timestamp} ms");
tracker.Initialize("page-1");

for (int frame = 1; frame <= 50; frame++)
{
    // A click on the open part of the ad (frames 10 to 13), then one on the covered part (30 to 33).
    if (frame == 10 || frame == 30)
    {
        Input.mousePosition = new Vector3(frame == 10 ? 350 : 480, 300, 0);
        Input.Press(0);
    }
    if (frame == 13 || frame == 33)
    {
        Input.Release(0);
    }
    Host.RunFrame(0.02f);
}

ExposureResult exposure = tracker.CalculateExposure();
Console.WriteLine($"impressions: {impressions}");
Console.WriteLine($"screen coverage: {exposure.ScreenCoverage}, visible ratio: {exposure.VisibleRatio}");
Console.WriteLine($"frame rate: {tracker.FrameRate}");

tracker.StopTracking();
for (int frame = 0; frame < 50; frame++)
{
    Host.RunFrame(0.02f);
}
Console.WriteLine($"impressions after StopTracking: {impressions}");
