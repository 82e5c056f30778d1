// Stand-in for NAudio.WinForms (not served): the static WinMM output-device queries of its WaveOut,
// made through NAudio.WinMM's interop as the library does.
using System;
using System.Runtime.InteropServices;

namespace NAudio.Wave
{
    public static partial class WaveOut
    {
        public static int DeviceCount => WaveInterop.waveOutGetNumDevs();

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            var caps = new WaveOutCapabilities();
            MmException.Try(WaveInterop.waveOutGetDevCaps((IntPtr)devNumber, out caps, Marshal.SizeOf(caps)), "waveOutGetDevCaps");
            return caps;
        }
    }
}
