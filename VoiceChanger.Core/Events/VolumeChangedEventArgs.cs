/*
 * Event arguments carrying one read-only volume value, set once in the constructor.
 */
using System;

namespace VoiceChanger.Core.Events;

public class VolumeChangedEventArgs : EventArgs
{
    public double Value { get; }

    public VolumeChangedEventArgs(double value)
    {
        Value = value;
    }
}
