/*
 * Plain voice path: records 16 kHz, 16-bit mono audio from the input device with NAudio and feeds
 * each captured block into a buffer played on the chosen output device, with optional noise
 * suppression first. When ear return is on, a second buffer and player send the same audio to the
 * user's own output for monitoring. StartAsync builds the whole chain through InitializeWave, and
 * StopAsync stops and disposes the recorder and the players. The data callback reads the noise
 * and ear-return settings on every block, so changing them takes effect while recording.
 */
using NAudio.Wave;
using System.Threading.Tasks;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Infrastructure.Voice.Original
{
    public class OriginalVoiceChanger : IVoiceChanger
    {
        private WaveFormat _waveFormat = null;
        private WaveInEvent _waveIn = null;
        private WaveOutEvent _waveOut = null;
        private BufferedWaveProvider _bufferedWaveProvider = null;

        /// <summary>
        /// Stays null unless EarReturn was on when the chain was built. Every use checks for null.
        /// </summary>
        private WaveOutEvent _secondaryWaveOut = null;
        private BufferedWaveProvider _secondaryBufferedWaveProvider = null;

        private readonly IDeviceService _deviceService;
        public OriginalVoiceChanger(IDeviceService deviceService)
        {
            _deviceService = deviceService;
        }

        /// <summary>
        /// EarReturn is read here and when building the chain; the monitoring player is started
        /// only if it was built.
        /// </summary>
        public Task StartAsync(VoiceItem item)
        {
            InitializeWave();

            _waveIn.StartRecording();
            _waveOut.Play();

            if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryWaveOut != null)
            {
                _secondaryWaveOut.Play();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The handler is detached first so that no late block reaches the providers being cleared.
        /// The recorder and the players are disposed in finally even if stopping throws; the next
        /// start builds new ones.
        /// </summary>
        public async Task StopAsync()
        {
            try
            {
                _waveIn.DataAvailable -= WaveIn_DataAvailable;
                _waveIn?.StopRecording();
                _waveOut?.Stop();
                _secondaryWaveOut?.Stop();

                _bufferedWaveProvider?.ClearBuffer();
                _secondaryBufferedWaveProvider?.ClearBuffer();
            }
            finally
            {
                _waveIn?.Dispose();
                _waveOut?.Dispose();
                _secondaryWaveOut?.Dispose();
            }
            await Task.Delay(100);
        }

        /// <summary>
        /// With BufferMilliseconds 50 at 16 kHz, each block is about 800 samples, or 1600 bytes of
        /// PCM16.
        /// </summary>
        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (AppSettings.Instance.DeviceSettings.EnableNoise)
            {
                // Bytes become floats, noise is suppressed in place, and the result is written
                // back as PCM16 at the same 16 kHz, so it still matches _waveFormat.
                var voice = AudioHelper.ConvertToFloats(e.Buffer, e.BytesRecorded);
                AudioHelper.NoiseProcess(voice, AppSettings.Instance.DeviceSettings.NoiseLevel.Value, 0.1f);
                var voiceBytes = AudioHelper.ConvertToPcm16Bytes(voice, 16000, 16000);
                _bufferedWaveProvider.AddSamples(voiceBytes, 0, voiceBytes.Length);

                if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryBufferedWaveProvider != null)
                {
                    // In this branch the monitoring chain gets the raw captured bytes, not the
                    // suppressed ones.
                    _secondaryBufferedWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
                }
            }
            else
            {
                _bufferedWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
                if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryBufferedWaveProvider != null)
                {
                    _secondaryBufferedWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
                }
            }
        }

        private void InitializeWave()
        {
            int inputDevice = _deviceService.GetInputDevice(false);
            int outputDevice = _deviceService.GetOutputDevice(false, isEarReturn: AppSettings.Instance.VoiceSettings.EarReturn);

            // 输入格式
            _waveFormat = new WaveFormat(16000, 16, 1);

            // 输入设备
            _waveIn = new WaveInEvent
            {
                DeviceNumber = inputDevice,
                WaveFormat = _waveFormat,
                BufferMilliseconds = 50,
                NumberOfBuffers = 3
            };
            // The handler is attached on each start and detached in StopAsync.
            _waveIn.DataAvailable += WaveIn_DataAvailable;

            // 主输出链
            _bufferedWaveProvider = new BufferedWaveProvider(_waveFormat) { DiscardOnBufferOverflow = true };
            // Both providers use _waveFormat, so every byte array added must be 16 kHz, 16-bit
            // mono. If playback falls behind, overflowing samples are dropped instead of throwing.
            _waveOut = new WaveOutEvent() { DeviceNumber = outputDevice };
            _waveOut.Init(_bufferedWaveProvider);

            // 耳返链（输出到自己）
            if (AppSettings.Instance.VoiceSettings.EarReturn)
            {
                // This branch runs only when EarReturn is true, so this requests the device with
                // earReturn false. The main output above was requested with earReturn true.
                int outputDeviceLocal = _deviceService.GetOutputDevice(false, isEarReturn: !AppSettings.Instance.VoiceSettings.EarReturn);
                _secondaryBufferedWaveProvider = new BufferedWaveProvider(_waveFormat) { DiscardOnBufferOverflow = true };
                _secondaryWaveOut = new WaveOutEvent { DeviceNumber = outputDeviceLocal };
                _secondaryWaveOut.Init(_secondaryBufferedWaveProvider);
            }
        }
    }
}
