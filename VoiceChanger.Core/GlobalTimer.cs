/*
 * Keeps one process-wide stopwatch, created on first access to Instance, that callers start and
 * stop and read as whole seconds elapsed.
 */
#pragma warning disable 414
#pragma warning disable IDE1006
#pragma warning disable IDE0051
#pragma warning disable IDE0044
#pragma warning disable IDE0060
#pragma warning disable IDE0090
#pragma warning disable IDE0025
#pragma warning disable IDE0017
using System;
using System.Diagnostics;

namespace VoiceChanger.Core
{

    public class GlobalTimer
    {
        public static GlobalTimer Instance => _instance.Value;

        private readonly Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first calls still build a single
        /// instance.
        /// </summary>
        private static readonly Lazy<GlobalTimer> _instance = new Lazy<GlobalTimer>(() => new GlobalTimer());

        private GlobalTimer() { }

        public void Start()
        {
            if (!_stopwatch.IsRunning) _stopwatch.Start();
        }

        public void Stop()
        {
            if (_stopwatch.IsRunning) _stopwatch.Stop();
        }

        /// <summary>
        /// The cast truncates, so 2.9 seconds reads as 2. Stopping and restarting keeps
        /// accumulating from the earlier total.
        /// </summary>
        public int GetElapsedSeconds() => (int)_stopwatch.Elapsed.TotalSeconds;
        public bool IsRunning => _stopwatch.IsRunning;
    }
}
