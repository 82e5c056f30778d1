/*
 * Exercises the infrastructure services against real files, a local HTTP listener and environment
 * variables instead of mocks. Remote config is fetched from a one-shot HttpListener on a free
 * loopback port; folder-based services run under a temporary XDG_CONFIG_HOME; recording and voice
 * changing write WAV files to the temp folder, which NAudio reads back. Where Windows audio
 * libraries are missing, the tests catch DllNotFoundException and call the recorder's handlers
 * directly. Shared settings are restored and temp files deleted in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Constants;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using VoiceChanger.Infrastructure.AppConfig;
using Xunit;

namespace VoiceChanger.Tests.Infrastructure
{
    public class AudioAndConfigServiceTests
    {
        private static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for later use.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public async Task RemoteConfigTakesPlatformEntryFromServerAndFallsBackWhenUnreachable()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                // Answers exactly one request with a flag whose default is true and whose official
                // platform entry is false.
                var serve = Task.Run(async () =>
                {
                    var ctx = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes("{\"version\":\"1\",\"featureFlags\":{\"showRiskElements\":{\"default\":true,\"platforms\":{\"official\":false}}}}");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });
                // the shipped appconfig.json names the Official platform
                var service = new RemoteConfigService(AppConfigProviderFactory.GetConfigProvider());
                // Before any load, the flag is already off.
                Assert.False(service.IsShowRiskElementsEnabled());
                await service.LoadConfigAsync($"http://127.0.0.1:{port}/remote_config.json");
                await serve;
                // After loading, the official entry overrides the true default.
                Assert.False(service.IsShowRiskElementsEnabled());
            }
            finally { listener.Close(); }

            var fallback = new RemoteConfigService(AppConfigProviderFactory.GetConfigProvider());
            // A free port with no listener makes the fetch fail, and the flag is then expected to
            // be on.
            await fallback.LoadConfigAsync($"http://127.0.0.1:{FreePort()}/remote_config.json");
            Assert.True(fallback.IsShowRiskElementsEnabled());
        }

        // Mono takes the roaming AppData folder from XDG_CONFIG_HOME
        private static void WithAppData(Action<string> body)
        {
            var old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // A fresh folder per call keeps tests from seeing each other's files.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            try { body(root); }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        private static string WriteWav(Func<int, float> sample)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            // 16000 samples at 16 kHz mono, 16 bit: one second.
            var samples = Enumerable.Range(0, 16000).Select(sample).ToArray();
            using (var w = new WaveFileWriter(file, new WaveFormat(16000, 16, 1)))
                w.WriteSamples(samples, 0, samples.Length);
            return file;
        }

        private static float[] ReadWav(string file, int rate)
        {
            using var reader = new WaveFileReader(file);
            Assert.Equal(rate, reader.WaveFormat.SampleRate);
            var result = new float[rate];
            // Reading exactly rate samples checks that the file holds a full second.
            Assert.Equal(rate, reader.ToSampleProvider().Read(result, 0, rate));
            return result;
        }

        [Fact]
        public void OnnxModelCheckLooksInTheOnnxFolder() => WithAppData(root =>
        {
            var folders = new FolderService();
            var onnx = folders.GetOnnxFolder();
            Assert.StartsWith(root, onnx);
            // The Ambient sound effect folder is a sibling of the Onnx folder.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(onnx), "Ambient"), folders.GetSoundEffectFolder(VoiceType.Ambient));
            var check = new OnnxFileService();
            // With no model file the check fails; a one-byte file with the expected name is enough
            // to pass.
            Assert.False(check.CheckDownloadVec762Onnx());
            Directory.CreateDirectory(onnx);
            File.WriteAllBytes(Path.Combine(onnx, OnnxConst.Vec762OnnxName), new byte[1]);
            Assert.True(check.CheckDownloadVec762Onnx());
        });

        [Fact]
        public void AuthCacheIsWrittenReadAndCleared()
        {
            var cache = new SteamAuthCacheService();
            cache.WriteAuthCache();
            // Reading right after writing succeeds, and reading after clearing fails.
            Assert.True(cache.ReadAuthCache());
            cache.ClearAuthCache();
            Assert.False(cache.ReadAuthCache());
        }

        [Fact]
        public void RecordingWritesBuffersToWavAndReportsPeakVolume()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            var record = new RecordService();
            var levels = new System.Collections.Generic.List<double>();
            record.VolumeChanged += (s, e) => levels.Add(e.Value);
            try
            {
                // no winmm here: the device fails to open after the file is created
                try { record.Start(file, 0); } catch (DllNotFoundException) { }
                // 3200 bytes is 1600 samples, 100 ms at 16 kHz; one sample of -16384 at byte 10 is
                // half scale, so 50 %.
                var buffer = new byte[3200];
                BitConverter.GetBytes((short)-16384).CopyTo(buffer, 10);
                record.OnDataAvailable(null, new WaveInEventArgs(buffer, buffer.Length));
                // An all-zero buffer reports 0.
                record.OnDataAvailable(null, new WaveInEventArgs(new byte[1600], 1600));
                // the lowest 16-bit sample is full scale
                record.OnDataAvailable(null, new WaveInEventArgs(BitConverter.GetBytes(short.MinValue), 2));
                // Called before the file is opened for reading; the same library error may surface
                // here.
                try { record.OnRecordingStopped(null, new StoppedEventArgs()); } catch (DllNotFoundException) { }
                // One level is reported per buffer.
                Assert.Equal(3, levels.Count);
                Assert.Equal(50.0, levels[0], 1);
                Assert.Equal(0.0, levels[1]);
                Assert.Equal(100.0, levels[2], 1);
                using var reader = new WaveFileReader(file);
                Assert.Equal(16000, reader.WaveFormat.SampleRate);
                // The data length is the sum of the buffers: 3200 + 1600 + 2 = 4802 bytes.
                Assert.Equal(4802, reader.Length);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ChangeFileVoiceWritesWavThroughOriginalPathWithNoiseGate()
        {
            // half a second of faint hiss, then half a second of tone
            var input = WriteWav(i => i < 8000 ? (i % 2 == 0 ? 0.001f : -0.001f) : 0.5f * (float)Math.Sin(i * 0.1));
            string output = null;
            var settings = AppSettings.Instance.DeviceSettings;
            var (oldNoise, oldLevel) = (settings.EnableNoise, settings.NoiseLevel);
            var service = new AudioService(new FolderService(), new DeviceService());
            try
            {
                // The gate threshold of 0.002 is above the ±0.001 hiss.
                settings.EnableNoise = true;
                settings.NoiseLevel = new NoiseLevel { Value = 0.002f };
                // a voice item without AI settings takes the original path
                output = service.ChangeFileVoice(input, new VoiceItem(), 0, "wav");
                var result = ReadWav(output, 16000);
                // Past the first 160 samples, the gated hiss stays under 0.0002 up to sample 7960.
                Assert.True(result.Skip(160).Take(7800).Max(Math.Abs) < 0.0002f);
                // The tone is checked from 160 samples after it starts, since the gate opens
                // gradually; its 0.5 amplitude stays above 0.45.
                Assert.True(result.Skip(8160).Max(Math.Abs) > 0.45f);
                service.LoadAudio(output);
                // Loading the output and seeking to half a second checks that the player sees the
                // one-second length and position.
                service.Seek(0.5);
                Assert.Equal(1.0, service.Duration.TotalSeconds, 2);
                Assert.Equal(0.5, service.CurrentTime.TotalSeconds, 2);
            }
            finally
            {
                service.Dispose();
                (settings.EnableNoise, settings.NoiseLevel) = (oldNoise, oldLevel);
                File.Delete(input);
                if (output != null) File.Delete(output);
            }
        }
    }
}
