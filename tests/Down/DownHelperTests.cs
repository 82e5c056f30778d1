/*
 * Runs the download helper executable as a child process with its storage root in a temp folder
 * and drives it over two named pipes: one JSON task line goes in on VoiceChanger_Task, and JSON
 * lines with Id and Progress come back on VoiceChanger_Progress. Objects are plain files written
 * under that root, so each test knows the bytes it expects. A download ends at progress 100, or at
 * 0 or less on failure. The last test uses the manager in this process instead and swaps its
 * private storage client by reflection to make the first range fail. Dispose kills the process and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VoiceChanger.Tests.Down
{
    // Runs VoiceChanger.Down.exe as the program starts it and talks to it over its two pipes.
    public sealed class DownHelperTests : IDisposable
    {
        /// <summary>
        /// Unique per test, since xUnit builds a new instance for each test; the folder serves as
        /// both storage root and HOME.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "down_" + Guid.NewGuid().ToString("N"));
        private Process _proc;
        private StreamReader _progress;

        public DownHelperTests() => Directory.CreateDirectory(_dir);

        private void Start()
        {
            // Starts the built executable of the assembly holding OssExeDownloadManager;
            // UseShellExecute must be false for EnvironmentVariables to be passed.
            var psi = new ProcessStartInfo(typeof(VoiceChanger.Down.OssExeDownloadManager).Assembly.Location) { UseShellExecute = false };
            // Points the helper's storage at the temp folder.
            psi.EnvironmentVariables["VOICECHANGER_OSS_ROOT"] = _dir;
            psi.EnvironmentVariables["VOICECHANGER_OSS_SECRET"] = "local";
            psi.EnvironmentVariables["HOME"] = _dir; // its registry and log stay in the temp folder
            _proc = Process.Start(psi);
            var pipe = new NamedPipeClientStream(".", "VoiceChanger_Progress", PipeDirection.In);
            // Waits up to 20 s for the helper to open its progress pipe; this reader is kept for
            // the whole test.
            pipe.Connect(20000);
            _progress = new StreamReader(pipe);
        }

        private byte[] PutObject(string name, int size)
        {
            var data = new byte[size];
            // Seeding with the size makes the content repeatable, and the returned bytes are what
            // the local file must equal.
            new Random(size).NextBytes(data);
            Directory.CreateDirectory(Path.Combine(_dir, "windows-voicechange", "Onnx"));
            // The file lies under windows-voicechange/Onnx in the root, so its key in a task line
            // is Onnx/ plus the name.
            File.WriteAllBytes(Path.Combine(_dir, "windows-voicechange", "Onnx", name), data);
            return data;
        }

        // Sends one task line and returns the progress values reported for it up to 100 or a failure.
        private List<double> Download(string id, string name, string localPath)
        {
            using (var pipe = new NamedPipeClientStream(".", "VoiceChanger_Task", PipeDirection.Out))
            {
                // Disposing the writer flushes the single JSON line before the pipe is closed.
                pipe.Connect(5000);
                using (var writer = new StreamWriter(pipe))
                    writer.WriteLine(JsonConvert.SerializeObject(new { Id = id, OssKey = "Onnx/" + name, DownExeLocalPath = localPath }));
            }
            var values = new List<double>();
            // Keeps reading while the last value lies strictly between 0 and 100, so a first value
            // of 100 or 0 ends the loop at once; that is how skips and failures come back as
            // one-element lists.
            while (values.Count == 0 || values[values.Count - 1] > 0 && values[values.Count - 1] < 100)
            {
                var line = JObject.Parse(_progress.ReadLine());
                // Every progress line read here must belong to this task.
                Assert.Equal(id, (string)line["Id"]);
                values.Add((double)line["Progress"]);
            }
            return values;
        }

        [Fact]
        public void DownloadsEachTaskInRangedPartsToTheLocalPath()
        {
            var big = PutObject("big.zip", 40 * 1024 * 1024 + 123); // three 16 MB ranges, the last one short
            var small = PutObject("small.zip", 5000);
            Start();
            string target = Path.Combine(_dir, "local", "big.zip");
            var progress = Download("a", "big.zip", target);
            // More than three values means intermediate reports arrived before the final 100.
            Assert.True(progress.Count > 3);
            Assert.True(big.SequenceEqual(File.ReadAllBytes(target)));
            Assert.False(File.Exists(target + ".tmp"));
            // A 5000-byte object is reported only as 100, with no intermediate values.
            Assert.Equal(new List<double> { 100 }, Download("b", "small.zip", Path.Combine(_dir, "local", "small.zip")));
            Assert.Equal(small, File.ReadAllBytes(Path.Combine(_dir, "local", "small.zip")));
        }

        [Fact]
        public void SkipsAFileOfTheSameSize()
        {
            PutObject("same.zip", 3000);
            string existing = Path.Combine(_dir, "local", "same.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(existing));
            // The local file has the object's size but all-zero content; it stays zeros, so size
            // alone decides the skip.
            File.WriteAllBytes(existing, new byte[3000]);
            Start();
            Assert.Equal(new List<double> { 100 }, Download("s", "same.zip", existing));
            Assert.Equal(new byte[3000], File.ReadAllBytes(existing));
        }

        [Fact]
        public void ReportsZeroAndLeavesNoFileForAMissingKey()
        {
            Start();
            string missing = Path.Combine(_dir, "local", "missing.zip");
            // A key with no object reports a single 0.
            Assert.Equal(new List<double> { 0 }, Download("m", "missing.zip", missing));
            Assert.False(File.Exists(missing) || File.Exists(missing + ".tmp"));
        }

        [Fact]
        public void ANewProgressReaderTakesOverFromTheLast()
        {
            PutObject("again.zip", 3000);
            Start();
            // After this reader closes, the reader opened next must receive this task's progress.
            _progress.Dispose(); // the program closes and starts again while the helper runs on
            var pipe = new NamedPipeClientStream(".", "VoiceChanger_Progress", PipeDirection.In);
            pipe.Connect(20000);
            _progress = new StreamReader(pipe);
            // Run on another task so that a hang fails at the 20 s wait instead of blocking the
            // test.
            var download = Task.Run(() => Download("r", "again.zip", Path.Combine(_dir, "local", "again.zip")));
            Assert.True(download.Wait(20000));
            Assert.Equal(new List<double> { 100 }, download.Result);
        }

        // The storage with the first range of each object failing, as a dropped connection does.
        private sealed class FirstRangeFails : IOss
        {
            private readonly IOss _oss;
            public FirstRangeFails(IOss oss) => _oss = oss;
            public ObjectMetadata GetObjectMetadata(string bucketName, string key) => _oss.GetObjectMetadata(bucketName, key);
            /// <summary>
            /// Only a range starting at byte 0 throws, so each object's first part fails and the
            /// other parts would succeed.
            /// </summary>
            public OssObject GetObject(GetObjectRequest request) => request.Range[0] == 0 ? throw new IOException("connection reset") : _oss.GetObject(request);
            public Uri GeneratePresignedUri(string bucketName, string key, DateTime expiration) => _oss.GeneratePresignedUri(bucketName, key, expiration);
            public PutObjectResult PutObject(string bucketName, string key, Stream content) => _oss.PutObject(bucketName, key, content);
        }

        // The manager in the program's own process, writing straight to the local path: a failed range
        // fails the download and leaves no file, so the next request fetches the whole object again.
        [Fact]
        public void AFailedRangeFailsTheDownloadAndTheNextOneFetchesItAgain()
        {
            var data = PutObject("range.zip", 40 * 1024 * 1024);
            string target = Path.Combine(_dir, "local", "range.zip");
            var manager = VoiceChanger.Down.OssExeDownloadManager.Instance;
            // The private _client field holds the storage client; it is replaced for each fetch
            // and restored in finally, since Instance is shared.
            var client = typeof(VoiceChanger.Down.OssExeDownloadManager).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance);
            var old = client.GetValue(manager);
            var root = Environment.GetEnvironmentVariable("VOICECHANGER_OSS_ROOT");
            // The root variable is set only while the client is built and is then put back,
            // leaving the process environment as it was.
            Environment.SetEnvironmentVariable("VOICECHANGER_OSS_ROOT", _dir);
            var oss = new OssClient("", "", "", new ClientConfiguration());
            Environment.SetEnvironmentVariable("VOICECHANGER_OSS_ROOT", root);
            int Fetch(IOss storage)
            {
                client.SetValue(manager, storage);
                var done = new TaskCompletionSource<int>();
                // The first progress value at or below 0 or at or above 100 completes the wait;
                // TrySetResult ignores any later values.
                manager.EnqueueDownload("Onnx/range.zip", target, VoiceChanger.Down.ExeDownloadPriority.Normal, p =>
                {
                    if (p.Progress <= 0 || p.Progress >= 100) done.TrySetResult(p.Progress);
                });
                Assert.True(done.Task.Wait(20000));
                return done.Task.Result;
            }
            try
            {
                // A result of 0 here followed by 100 with the plain client shows that the second
                // request fetched the whole object anew.
                Assert.Equal(0, Fetch(new FirstRangeFails(oss)));
                Assert.False(File.Exists(target));
                Assert.Equal(100, Fetch(oss));
                Assert.True(data.SequenceEqual(File.ReadAllBytes(target)));
            }
            finally
            {
                client.SetValue(manager, old);
            }
        }

        public void Dispose()
        {
            _progress?.Dispose();
            // Killing and waiting for exit comes before deleting the folder the process was using.
            if (_proc != null) { _proc.Kill(); _proc.WaitForExit(); }
            Directory.Delete(_dir, true);
        }
    }
}
