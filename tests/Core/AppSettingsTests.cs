/*
 * Checks the settings singleton's save and load against a temp file. Values must survive a save
 * and load, an unparsable file is deleted while the values in memory stay, a file locked by
 * another stream is kept, and the first save creates the folder. A last test counts which
 * device-settings changes raise SettingChanged.
 */
using System;
using System.IO;
using System.Reflection;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using Xunit;

namespace VoiceChanger.Tests.Core
{
    public class AppSettingsTests
    {
        // The settings file is pointed at a temp file, so no test touches the user's settings.
        private static readonly FieldInfo FileField = typeof(AppSettings).GetField("_settingsFile", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Swaps the shared instance's private file path for a fresh temp file, which
        /// Path.GetTempFileName creates empty. It then runs the test and, even when the test fails,
        /// restores the path and deletes the file.
        /// </summary>
        private static void WithTempFile(Action<AppSettings, string> test)
        {
            var settings = AppSettings.Instance;
            var original = FileField.GetValue(settings);
            var file = Path.GetTempFileName();
            FileField.SetValue(settings, file);
            try { test(settings, file); }
            finally { FileField.SetValue(settings, original); File.Delete(file); }
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            WithTempFile((s, file) =>
            {
                var device = s.DeviceSettings;
                var (oldInput, oldNoise, oldInfer, oldLeft) = (device.InputDevice, device.NoiseLevel, device.AiInferType, s.WindowPosition.Left);
                // The instance is shared, so the changed values are put back in finally, whatever
                // the asserts do.
                try
                {
                    device.InputDevice = new AudioDeviceInfo { Name = "Mic", MMDeviceID = "{mic}", NAudioIndex = 2, FMODIndex = 3 };
                    device.NoiseLevel = new NoiseLevel { Index = 2, Display = "low", Value = 0.001f };
                    device.AiInferType = AiInferType.NGpu;
                    s.WindowPosition.Left = 120.5;
                    s.Save();

                    // Clearing the values before Load means the asserts can only pass if Load read
                    // them back from the file.
                    device.InputDevice = null;
                    device.NoiseLevel = null;
                    device.AiInferType = AiInferType.Cpu;
                    s.WindowPosition.Left = 0;
                    s.Load();

                    Assert.Equal("{mic}", device.InputDevice.MMDeviceID);
                    Assert.Equal(3, device.InputDevice.FMODIndex);
                    Assert.Equal(0.001f, device.NoiseLevel.Value);
                    Assert.Equal(AiInferType.NGpu, device.AiInferType);
                    Assert.Equal(120.5, s.WindowPosition.Left);
                }
                finally
                {
                    (device.InputDevice, device.NoiseLevel, device.AiInferType, s.WindowPosition.Left) = (oldInput, oldNoise, oldInfer, oldLeft);
                }
            });
        }

        [Fact]
        public void UnparsableSettingsFileIsDeletedAndValuesKept()
        {
            WithTempFile((s, file) =>
            {
                var left = s.WindowPosition.Left;
                File.WriteAllText(file, "{ not json");
                s.Load();
                Assert.False(File.Exists(file));
                Assert.Equal(left, s.WindowPosition.Left);
            });
        }

        [Fact]
        public void LockedSettingsFileIsKept()
        {
            WithTempFile((s, file) =>
            {
                File.WriteAllText(file, "{ \"EnableDebug\": false }");
                // FileShare.None keeps Load from opening the file while this stream is open. The
                // test passes only if Load does not throw and the file is still there afterwards.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    s.Load();
                Assert.True(File.Exists(file));
            });
        }

        [Fact]
        public void FirstSaveCreatesTheSettingsFolder()
        {
            WithTempFile((s, file) =>
            {
                var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                // The new folder does not exist until Save creates it. WithTempFile resets the
                // path to the original afterwards, so only the folder needs removing here.
                FileField.SetValue(s, Path.Combine(dir, "appsettings.json"));
                try
                {
                    s.Save();
                    Assert.True(File.Exists(Path.Combine(dir, "appsettings.json")));
                }
                finally
                {
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                }
            });
        }

        [Fact]
        public void OnlyADeviceChangeRaisesSettingChanged()
        {
            var device = new DeviceSettings();
            // The test expects 2 raises, from the new output and input devices. The noise switch,
            // the noise level and assigning the same input device again must raise nothing.
            int raised = 0;
            device.SettingChanged += () => raised++;
            device.EnableNoise = true;
            device.NoiseLevel = new NoiseLevel();
            device.OutputDevice = new AudioDeviceInfo();
            device.InputDevice = new AudioDeviceInfo();
            device.InputDevice = device.InputDevice;
            Assert.Equal(2, raised);
        }
    }
}
