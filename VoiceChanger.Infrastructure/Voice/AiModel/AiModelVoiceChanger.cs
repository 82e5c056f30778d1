/*
 * Converts microphone speech on the CPU: each 50 ms capture chunk becomes a float array that is
 * handed to an OrderedInferenceQueue, which runs overlapping batches through the ONNX model in the
 * background. A polling loop started by StartAsync takes finished batches. PlayAudio crossfades
 * each one against the tail of the previous output and writes 16-bit PCM into the main output
 * buffer, and also into a monitor buffer when ear return is on. StartAsync builds the queue, then
 * the devices, starts capture and playback, and only then starts the queue's workers. StopAsync
 * unhooks capture before tearing everything down.
 */
using NAudio.Wave;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.ML;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Infrastructure.Voice.AiModel
{
    public class AiModelVoiceChanger : IVoiceChanger
    {
        private readonly IFolderService _folderService;
        private readonly IDeviceService _deviceService;
        private WaveInEvent _waveIn;
        private WaveOutEvent _waveOut;
        private WaveFormat _waveFormat = null;
        private BufferedWaveProvider _bufferedWaveProvider;
        private WaveOutEvent _secondaryWaveOut = null;
        private BufferedWaveProvider _secondaryBufferedWaveProvider = null;
        /// <summary>
        /// Length of one capture chunk and of one pipeline segment, since it is passed to
        /// WaveInEvent as BufferMilliseconds.
        /// </summary>
        private int _segMilliseconds = 50;
        /// <summary>
        /// Span of one inference batch; StartAsync divides it by _segMilliseconds, 200 / 50 = 4
        /// segments per batch.
        /// </summary>
        private int _inferPerMs = 200;
        private int _modelSampleRate;
        private int _segPerBatchNum;
        private int _segLength;

        private CancellationTokenSource _cts;
        private OrderedInferenceQueue _queue;
        /// <summary>
        /// Full output of the batch played last; PlayAudio uses its tail as the fade-out side of
        /// the next crossfade, and it is null until the first batch of each start plays.
        /// </summary>
        private float[] _lastBuffer;

        public AiModelVoiceChanger(IFolderService folderService, IDeviceService deviceService)
        {
            _folderService = folderService;
            _deviceService = deviceService;
        }

        private void InitializeWave()
        {
            var inputDevice = _deviceService.GetInputDevice(false);
            var outputDevice = _deviceService.GetOutputDevice(false, AppSettings.Instance.VoiceSettings.EarReturn);

            // Mono 16-bit PCM at the model's own rate, so captured samples go to the model and
            // converted samples go to the speakers without any rate change.
            _waveFormat = new WaveFormat(_modelSampleRate, 1);

            // Three 50 ms buffers; each DataAvailable delivers about one segment, which becomes
            // one entry in the queue's list.
            _waveIn = new WaveInEvent
            {
                DeviceNumber = inputDevice,
                WaveFormat = _waveFormat,
                BufferMilliseconds = _segMilliseconds,
                NumberOfBuffers = 3
            };
            _waveIn.DataAvailable += WaveIn_DataAvailable;

            // Rate * 2 bytes is one second of 16-bit mono audio; once it is full, new samples are
            // dropped instead of throwing, so at most about a second of converted audio waits
            // here.
            _bufferedWaveProvider = new BufferedWaveProvider(_waveFormat)
            {
                DiscardOnBufferOverflow = true,
                BufferLength = _modelSampleRate * 2
            };

            _waveOut = new WaveOutEvent
            {
                DeviceNumber = outputDevice
            };
            _waveOut.Init(_bufferedWaveProvider);

            if (AppSettings.Instance.VoiceSettings.EarReturn)
            {
                // Calls the device service with the flag opposite to the main output's call, so
                // the two outputs can resolve to different devices.
                var secondaryOutputDevice = _deviceService.GetOutputDevice(false, !AppSettings.Instance.VoiceSettings.EarReturn);

                // Uses the default buffer length, unlike the one-second main buffer.
                _secondaryBufferedWaveProvider = new BufferedWaveProvider(_waveFormat)
                {
                    DiscardOnBufferOverflow = true
                };

                _secondaryWaveOut = new WaveOutEvent
                {
                    DeviceNumber = secondaryOutputDevice
                };
                _secondaryWaveOut.Init(_secondaryBufferedWaveProvider);
            }
        }

        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (e.Buffer.Length == 0)
                return;

            // Only BytesRecorded bytes hold new audio, so only they are converted even if the
            // buffer is larger.
            float[] floats = AudioHelper.ConvertToFloats(e.Buffer, e.BytesRecorded);

            // A chunk arriving while _queue is null is dropped.
            _queue?.Enqueue(floats);
        }

        private void PlayAudio(InferenceTask task)
        {
            if (_bufferedWaveProvider == null)
                return;

            if (task == null)
                return;

            float[] audio = task.Output;

            float[] onlyPlayAudio;
            // With no earlier output there is nothing to fade from, so the selected clips play
            // directly; the first batch's PlayClips is at most 4.
            if (_lastBuffer == null)
            {
                //第一次时没有缓存，直接取推理剪裁后的最后一段即可

                onlyPlayAudio = AudioHelper.GetClipsFromEnd(audio, _segPerBatchNum, task.PlayClips, _segLength);
            }
            else
            {
                //淡入淡出
                float[] oldBuffer = _lastBuffer.Skip((_segPerBatchNum - 1) * _segLength).ToArray();
                // oldBuffer above skips the first (_segPerBatchNum - 1) segments of the previous
                // output, e.g. 3 * 2000 = 6000 samples at 40000 Hz, and keeps the rest as the
                // fade-out side; the clips chosen by PlayClips are the fade-in side.
                float[] newBuffer = AudioHelper.GetClipsFromEnd(audio, _segPerBatchNum, task.PlayClips, _segLength);

                onlyPlayAudio = AudioHelper.Fade(oldBuffer, newBuffer);
            }

            // Stored only after use, so each crossfade pairs a batch with the one played just
            // before it.
            _lastBuffer = audio; //把原始推理数据暂存起来


            byte[] pcmData = AudioHelper.FloatToPcm(onlyPlayAudio);

            _bufferedWaveProvider.AddSamples(pcmData, 0, pcmData.Length);

            // The monitor output receives the same bytes as the main output.
            if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryBufferedWaveProvider != null)
            {
                _secondaryBufferedWaveProvider.AddSamples(pcmData, 0, pcmData.Length);
            }
        }

        public Task StartAsync(VoiceItem item)
        {
            string path = Path.Combine(_folderService.GetOnnxFolder(), item.RealFileName);
            _modelSampleRate = item.AiInferSettings.AiInfer_SampleRate;
            _segPerBatchNum = _inferPerMs / _segMilliseconds; //一批推理需要的数据段数
            // The length of one capture chunk, e.g. 44100 * 50 / 1000 = 2205 samples per segment.
            _segLength = _modelSampleRate * _segMilliseconds / 1000; //一段数据长度

            // A new session fades its first batch against nothing, not the last session's output.
            _lastBuffer = null;
            _cts = new CancellationTokenSource();

            // Always the CPU provider with device index 0 here; settings are not consulted.
            MLExecutionProvider device = MLExecutionProvider.CPU;

            _queue = new OrderedInferenceQueue(path, _modelSampleRate, _segPerBatchNum, _inferPerMs, device, 0);

            InitializeWave();


            _waveIn.StartRecording();
            _waveOut.Play();

            if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryWaveOut != null)
            {
                _secondaryWaveOut.Play();
            }

            // Start replaces the queue's sample list, so chunks recorded between StartRecording
            // and this call are discarded.
            _queue.Start();

            // StartNew with an async lambda hands back control at the lambda's first await, so
            // StartAsync returns while this loop runs until _cts is cancelled; it sleeps 5 ms
            // whenever no batch is ready.
            Task.Factory.StartNew(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    // _queue becomes null once StopAsync runs, so it is read once per pass; the
                    // loop idles here until the cancellation check ends it.
                    var queue = _queue;
                    if (queue == null)
                    {
                        await Task.Delay(5);
                        continue;
                    }

                    if (queue.TryDequeue(out InferenceTask result))
                    {
                        if (result != null)
                            PlayAudio(result);
                    }
                    else
                    {
                        await Task.Delay(5);
                    }
                    result = null;
                }
            }, _cts.Token);

            return Task.CompletedTask;
        }

        public async Task StopAsync()
        {
            try
            {
                if (_waveIn != null)
                {
                    // Unhooked first so no new chunk is enqueued while the pipeline shuts down.
                    _waveIn.DataAvailable -= WaveIn_DataAvailable;
                }

                _cts?.Cancel();
                // Stop waits up to two seconds for the queue's workers.
                _queue?.Stop();

                _waveIn?.StopRecording();
                _waveOut?.Stop();

                _secondaryWaveOut?.Stop();

                // Drops converted audio that has not been played yet.
                _bufferedWaveProvider?.ClearBuffer();
                _secondaryBufferedWaveProvider?.ClearBuffer();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even when a stop step threw, so the devices are always disposed and the
                // next StartAsync builds fresh ones.
                _queue = null;
                _waveIn?.Dispose();
                _waveOut?.Dispose();
                _secondaryWaveOut?.Dispose();
            }
            await Task.Delay(100);
        }
    }
}
