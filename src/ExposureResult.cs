/// <summary>
/// Holds two settable float values, ScreenCoverage and VisibleRatio, for callers.
/// </summary>
internal sealed class ExposureResult
{
    internal float ScreenCoverage { get; set; }

    internal float VisibleRatio { get; set; }
}
