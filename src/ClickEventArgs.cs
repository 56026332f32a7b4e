/*
 * Holds a previous and a current click record for event handlers.
 */
using System;

internal sealed class ClickEventArgs : EventArgs
{
    internal ClickRecord Previous { get; set; }

    internal ClickRecord Current { get; set; }
}
