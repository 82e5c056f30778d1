/*
 * Checks AudioHelper's sample-level rules with small hand-made arrays whose results can be worked
 * out by hand, and how DeviceService picks a device index from the saved settings. The device test
 * changes the shared AppSettings singleton and restores it in finally.
 */
using System;
using System.Linq;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using VoiceChanger.Infrastructure.Utils;
using Xunit;

namespace VoiceChanger.Tests.Infrastructure
{
    public class AudioRuleTests
    {
        [Fact]
        public void NoiseGateLowersQuietFramesAndKeepsLoudOnes()
        {
            // 320 samples at 0.001, below the 0.002 threshold, then 320 samples at 0.5.
            var audio = Enumerable.Repeat(0.001f, 320).Concat(Enumerable.Repeat(0.5f, 320)).ToArray();
            AudioHelper.NoiseProcess(audio, 0.002f, 0.1f);
            // A quiet sample is scaled by the 0.1 factor: 0.001 × 0.1 = 0.0001.
            Assert.Equal(0.0001f, audio[200], 6);
            // Just after the loud part starts, the level is still below 0.5, so the gate opens
            // gradually; the last sample keeps 0.5.
            Assert.True(audio[330] < 0.5f);
            Assert.Equal(0.5f, audio[639], 6);
        }

        [Fact]
        public void Pcm16ConversionResamplesLinearlyAndClips()
        {
            // Two samples at 8 kHz become four at 16 kHz, and 8 bytes are read back as four 16-bit
            // samples: the middle value is interpolated and the last repeats 0.5.
            var up = AudioHelper.ConvertToFloats(AudioHelper.ConvertToPcm16Bytes(new[] { 0f, 0.5f }, 8000, 16000), 8);
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.5f }, up.Select(v => (float)Math.Round(v, 3)));
            // Halving the rate keeps every other sample: 0 and 0.4.
            var down = AudioHelper.ConvertToFloats(AudioHelper.ConvertToPcm16Bytes(new[] { 0f, 0.2f, 0.4f, 0.6f }, 16000, 8000), 4);
            Assert.Equal(new[] { 0f, 0.4f }, down.Select(v => (float)Math.Round(v, 3)));
            var same = AudioHelper.ConvertToPcm16Bytes(new[] { 1.5f, -1.5f }, 16000, 16000);
            // Out-of-range values clip to ±32767, so the negative side does not reach
            // short.MinValue.
            Assert.Equal(new[] { short.MaxValue, (short)-short.MaxValue }, new[] { BitConverter.ToInt16(same, 0), BitConverter.ToInt16(same, 2) });
        }

        [Fact]
        public void CrossfadeBlendsOldTailIntoNewClips()
        {
            // The last two clips of two samples each are 6 to 9.
            var clips = AudioHelper.GetClipsFromEnd(Enumerable.Range(0, 10).Select(i => (float)i).ToArray(), 5, 2, 2);
            Assert.Equal(new[] { 6f, 7f, 8f, 9f }, clips);
            // Asking for more clips than fit returns the whole buffer.
            Assert.Equal(10, AudioHelper.GetClipsFromEnd(new float[10], 5, 9, 2).Length);
            var faded = AudioHelper.Fade(new[] { 1f, 1f, 1f }, new float[5]);
            // With a silent new buffer, the output shows the old tail's weight falling 0.75, 0.5,
            // 0.25 over its three samples; past the tail, the new samples are kept.
            Assert.Equal(new[] { 0.75f, 0.5f, 0.25f, 0f, 0f }, faded);
        }

        [Fact]
        public void PeakVolumeIsLoudestSampleInPercent()
        {
            // the last sample is full scale but lies past the recorded bytes
            var bytes = new byte[] { 100, 0, 0, 0xC0, 0xFF, 0x7F };
            // Only the first 4 bytes count: the samples are 100 and 0xC000 = -16384, and 16384 /
            // 32768 is 50 %.
            Assert.Equal(50f, AudioHelper.CalculatePeakVolume(bytes, 4), 3);
        }

        [Fact]
        public void DeviceIndexComesFromSavedDeviceForTheAskedLibrary()
        {
            var settings = AppSettings.Instance.DeviceSettings;
            var (oldIn, oldOut) = (settings.InputDevice, settings.OutputDevice);
            try
            {
                settings.InputDevice = new AudioDeviceInfo { NAudioIndex = 2, FMODIndex = null };
                settings.OutputDevice = new AudioDeviceInfo { NAudioIndex = 1, FMODIndex = 3 };
                var devices = new DeviceService();
                // Here false yields the NAudio index and true the FMOD one, which is null and so
                // gives -1.
                Assert.Equal(2, devices.GetInputDevice(false));
                Assert.Equal(-1, devices.GetInputDevice(true));
                Assert.Equal(3, devices.GetOutputDevice(true, true));
                // without ear return the virtual card is wanted, and no device list was read yet
                Assert.Equal(-1, devices.GetOutputDevice(false, false));
            }
            finally { (settings.InputDevice, settings.OutputDevice) = (oldIn, oldOut); }
        }
    }
}
