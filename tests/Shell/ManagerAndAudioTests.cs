using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using VoiceChanger.Core;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Tools;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    public class ManagerAndAudioTests
    {
        private sealed class Engine : IVoiceChanger
        {
            private readonly string _name;
            private readonly List<string> _log;
            public Engine(string name, List<string> log) { _name = name; _log = log; }
            public Task StartAsync(VoiceItem item) { _log.Add($"start {_name} {item?.Id}"); return Task.CompletedTask; }
            public Task StopAsync() { _log.Add($"stop {_name}"); return Task.CompletedTask; }
        }

        [Fact]
        public void ManagerStartsSwitchesAndStopsTheEngineTheItemCallsFor()
        {
            var settings = AppSettings.Instance;
            var old = (settings.VoiceSettings.VoiceItem, settings.DeviceSettings.AiInferType);
            var log = new List<string>();
            var manager = new VoiceChangerManager(new Engine("original", log), new Engine("fmod", log), new Engine("ai", log), new Engine("cuda", log));
            var fmod = new VoiceItem { Id = "robot", FModSettings = new FModSettings() };
            var ai = new VoiceItem { Id = "girl", AiInferSettings = new AiInferSettings() };
            try
            {
                settings.DeviceSettings.AiInferType = AiInferType.Cpu;
                manager.SwitchTo(fmod).Wait();
                Assert.False(manager.IsRunning);
                Assert.Empty(log); // switching while stopped only chooses the voice
                manager.StartAsync().Wait();
                manager.StartAsync().Wait();
                Assert.True(manager.IsRunning);
                manager.SwitchTo(ai).Wait();
                settings.DeviceSettings.AiInferType = AiInferType.CUDA;
                manager.SwitchEarReturn().Wait();
                manager.SwitchTo(new VoiceItem { Id = "Original_00" }).Wait();
                manager.StopAsync().Wait();
                Assert.False(manager.IsRunning);
                manager.StopAsync().Wait();
                Assert.Equal(new[]
                {
                    "start fmod robot", "stop fmod", "start ai girl", "stop ai", "start cuda girl", "stop cuda", "start original Original_00", "stop original"
                }, log);
            }
            finally
            {
                (settings.VoiceSettings.VoiceItem, settings.DeviceSettings.AiInferType) = old;
            }
        }

        [Fact]
        public void UsageTimeIsCountedWhileTheVoiceChainRuns()
        {
            var log = new List<string>();
            var manager = new VoiceChangerManager(new Engine("original", log), new Engine("fmod", log), new Engine("ai", log), new Engine("cuda", log));
            int before = GlobalTimer.Instance.GetElapsedSeconds();
            manager.StartAsync().Wait();
            Thread.Sleep(1100);
            manager.StopAsync().Wait();
            int counted = GlobalTimer.Instance.GetElapsedSeconds();
            Assert.True(counted >= before + 1);
            Thread.Sleep(1100); // time with the chain stopped is not usage
            Assert.Equal(counted, GlobalTimer.Instance.GetElapsedSeconds());
        }

        [Fact]
        public void AudioDurationOfAWav()
        {
            var path = ShellTestEnv.TempFile("tone.wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new WaveFileWriter(path, new WaveFormat(16000, 16, 1)))
                writer.Write(new byte[16000 * 2 * 3 / 2], 0, 16000 * 3);
            Assert.Equal(1.5, AudioDurationCalculator.GetAudioDuration(path), 3);
            Assert.Equal(-1, AudioDurationCalculator.GetAudioDuration(ShellTestEnv.TempFile("none.wav")));
        }
    }
}
