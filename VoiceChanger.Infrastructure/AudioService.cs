/*
 * Plays one loaded file on a numbered WinMM output device with pause, stop and seek, plus short
 * feedback sounds and a background sound on players of their own. ChangeFileVoice converts a whole
 * file with the engines of the real-time changers: items with AI settings go through the RVC model
 * chunk by chunk, other items take the original path (noise gate when it is on). WAV is written
 * everywhere; mp3 and aac go through Media Foundation, which only Windows has.
 */
using NAudio.MediaFoundation;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.ML;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Infrastructure
{
    public class AudioService : IAudioService
    {
        public event Action PlaybackStopped;

        private readonly IFolderService _folderService;
        private readonly IDeviceService _deviceService;
        private WaveStream _reader;
        private WaveOutEvent _waveOut;
        private WaveOutEvent _feedbackOut;
        private WaveOutEvent _bgOut;

        public AudioService(IFolderService folderService, IDeviceService deviceService)
        {
            _folderService = folderService;
            _deviceService = deviceService;
        }

        public string FilePath { get; private set; }
        public string FileName => Path.GetFileName(FilePath);
        public TimeSpan Duration => _reader?.TotalTime ?? TimeSpan.Zero;
        public TimeSpan CurrentTime => _reader?.CurrentTime ?? TimeSpan.Zero;
        public bool IsPlaying => _waveOut?.PlaybackState == PlaybackState.Playing;

        public void LoadAudio(string filePath)
        {
            StopMain();
            _reader?.Dispose();
            _reader = OpenReader(filePath);
            FilePath = filePath;
        }

        /// <summary>
        /// A paused file resumes on the same device; otherwise playback starts from the current
        /// position, loading the file first when another one is loaded.
        /// </summary>
        public void Play(string filePath, int outputDevice)
        {
            if (_reader == null || filePath != FilePath)
                LoadAudio(filePath);
            if (_waveOut == null || _waveOut.DeviceNumber != outputDevice)
            {
                StopMain();
                _waveOut = new WaveOutEvent { DeviceNumber = outputDevice };
                _waveOut.PlaybackStopped += OnPlaybackStopped;
                _waveOut.Init(_reader);
            }
            _waveOut.Play();
        }

        public void Pause() => _waveOut?.Pause();

        /// <summary>
        /// Stops the file and the background sound and rewinds the file; PlaybackStopped is raised
        /// only when a file plays to its end.
        /// </summary>
        public void Stop()
        {
            StopMain();
            StopPlayer(ref _bgOut);
            if (_reader != null)
                _reader.Position = 0;
        }

        public void Seek(double progress)
        {
            if (_reader != null)
                _reader.CurrentTime = TimeSpan.FromTicks((long)(_reader.TotalTime.Ticks * Math.Max(0, Math.Min(1, progress))));
        }

        // 反馈音效放到用户自己的输出设备
        public void PlayFeedbackEffect(string filePath) => PlayOnce(ref _feedbackOut, filePath, _deviceService.GetOutputDevice(false, true));

        // 背景音与音效走同一输出
        public void PlayBgEffect(string filePath) => PlayOnce(ref _bgOut, filePath, _deviceService.GetOutputDevice(false, AppSettings.Instance.VoiceSettings.EarReturn));

        public string ChangeFileVoice(string filePath, VoiceItem voiceItem, int pitch, string format)
        {
            var aiSettings = voiceItem.AiInferSettings;
            int rate;
            float[] audio;
            using (var reader = OpenReader(filePath))
                audio = ReadMono(reader, out rate);

            if (aiSettings != null)
            {
                int modelRate = aiSettings.AiInfer_SampleRate;
                var resampled = AudioHelper.ConvertToPcm16Bytes(audio, rate, modelRate);
                audio = AudioHelper.ConvertToFloats(resampled, resampled.Length);
                rate = modelRate;
                var provider = AppSettings.Instance.DeviceSettings.AiInferType == AiInferType.CUDA ? MLExecutionProvider.CUDA : MLExecutionProvider.CPU;
                var rvc = new OnnxRVC(Path.Combine(_folderService.GetOnnxFolder(), voiceItem.RealFileName), provider,
                    provider == MLExecutionProvider.CUDA ? _deviceService.GetNvidiaGpuIndex() : 0);
                // 按 5 秒分段推理，每段向前多取 10 ms，与上一段的结尾交叉淡化
                int chunk = rate * 5, fade = rate / 100;
                var output = new List<float>(audio.Length);
                for (int start = 0; start < audio.Length; start += chunk)
                {
                    int from = Math.Max(0, start - fade), overlap = start - from;
                    var part = new float[Math.Min(start + chunk, audio.Length) - from];
                    Array.Copy(audio, from, part, 0, part.Length);
                    var converted = rvc.InferData(rvc.PrepareInferData(part, rate, 0, pitch, 0f, true));
                    var faded = AudioHelper.Fade(output.GetRange(output.Count - overlap, overlap).ToArray(), converted);
                    output.RemoveRange(output.Count - overlap, overlap);
                    output.AddRange(faded);
                }
                audio = output.ToArray();
            }
            else if (AppSettings.Instance.DeviceSettings.EnableNoise)
            {
                AudioHelper.NoiseProcess(audio, AppSettings.Instance.DeviceSettings.NoiseLevel.Value, 0.1f);
            }

            string outFile = Path.Combine(Path.GetTempPath(), $"{Path.GetFileNameWithoutExtension(filePath)}_{DateTime.Now:yyyyMMddHHmmssfff}.{format}");
            bool wav = !format.Equals("mp3", StringComparison.OrdinalIgnoreCase) && !format.Equals("aac", StringComparison.OrdinalIgnoreCase);
            // Media Foundation's encoders take 44.1 kHz
            var pcm = AudioHelper.ConvertToPcm16Bytes(audio, rate, wav ? rate : 44100);
            var source = new RawSourceWaveStream(new MemoryStream(pcm), new WaveFormat(wav ? rate : 44100, 16, 1));
            if (wav)
                WaveFileWriter.CreateWaveFile(outFile, source);
            else
            {
                MediaFoundationApi.Startup();
                if (format.Equals("mp3", StringComparison.OrdinalIgnoreCase))
                    MediaFoundationEncoder.EncodeToMp3(source, outFile);
                else
                    MediaFoundationEncoder.EncodeToAac(source, outFile);
            }
            return outFile;
        }

        public void Dispose()
        {
            Stop();
            StopPlayer(ref _feedbackOut);
            _reader?.Dispose();
            _reader = null;
        }

        /// <summary>
        /// RIFF content opens as WAV whatever the extension (the recorder writes WAV under the
        /// chosen format's name); anything else goes to Media Foundation.
        /// </summary>
        private static WaveStream OpenReader(string filePath)
        {
            var head = new byte[4];
            using (var fs = File.OpenRead(filePath))
                fs.Read(head, 0, 4);
            if (head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F')
                return new WaveFileReader(filePath);
            return new MediaFoundationReader(filePath);
        }

        private static float[] ReadMono(WaveStream reader, out int rate)
        {
            var samples = reader.ToSampleProvider();
            int channels = samples.WaveFormat.Channels;
            rate = samples.WaveFormat.SampleRate;
            var mono = new List<float>();
            var buffer = new float[rate * channels];
            int read;
            while ((read = samples.Read(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i + channels <= read; i += channels)
                {
                    float sum = 0;
                    for (int c = 0; c < channels; c++) sum += buffer[i + c];
                    mono.Add(sum / channels);
                }
            return mono.ToArray();
        }

        private void PlayOnce(ref WaveOutEvent player, string filePath, int outputDevice)
        {
            StopPlayer(ref player);
            var reader = OpenReader(filePath);
            var output = new WaveOutEvent { DeviceNumber = outputDevice };
            output.PlaybackStopped += (s, e) => reader.Dispose();
            output.Init(reader);
            output.Play();
            player = output;
        }

        private void StopMain()
        {
            if (_waveOut != null)
                _waveOut.PlaybackStopped -= OnPlaybackStopped;
            StopPlayer(ref _waveOut);
        }

        private static void StopPlayer(ref WaveOutEvent player)
        {
            player?.Stop();
            player?.Dispose();
            player = null;
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e) => PlaybackStopped?.Invoke();
    }
}
