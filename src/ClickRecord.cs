using UnityEngine;

internal sealed class ClickRecord
{
    internal Vector3 Position { get; set; }

    // Game time in milliseconds.
    internal float Timestamp { get; set; }
}
