/*
 * Same capture, crossfade and playback path as the CPU changer, but batches go through
 * OrderedInferenceQueue and cover 250 ms, or five 50 ms segments. The execution provider comes
 * from settings and the GPU index from the device service. DataAvailable feeds each chunk to the
 * queue, and a polling loop started in StartAsync takes finished tasks. PlayAudio fades each task
 * against the tail of the previous output and writes PCM to the main buffer, and with ear return
 * on also to the monitor buffer. StopAsync unhooks capture, cancels the loop, stops the queue and
 * the devices, and always disposes the devices.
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
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.ML;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Infrastructure.Voice.AiModel;

namespace VoiceChanger.Infrastructure.Voice.AiCuda
{
    public class CudaVoiceChanger : IVoiceChanger
    {
        private readonly IFolderService _folderService;
        private readonly IDeviceService _deviceService;
        private WaveInEvent _waveIn;
        private WaveOutEvent _waveOut;
        private WaveFormat _waveFormat = null;
        /// <summary>
        /// Sized below to one second of audio; the main output reads only from it.
        /// </summary>
        private BufferedWaveProvider _bufferedWaveProvider;
        private WaveOutEvent _secondaryWaveOut = null;
        private BufferedWaveProvider _secondaryBufferedWaveProvider = null;
        private int _segMilliseconds = 50; //一个推理分段数据长度 ms
        private int _inferPerMs = 250; //每次发起推理的数据长度 ms
        private int _modelSampleRate;

        private int _segPerBatchNum; //一批推理需要的数据段数
        private int _segLength; // 一段数据长度 samples

        private CancellationTokenSource _cts;
        private OrderedInferenceQueue _queue;
        /// <summary>
        /// Full output of the last played batch; the part after its first _segPerBatchNum - 1
        /// segments fades into the next batch, and it is null before the first one of each start.
        /// </summary>
        private float[] _lastBuffer;

        public CudaVoiceChanger(IFolderService folderService, IDeviceService deviceService)
        {
            _folderService = folderService;
            _deviceService = deviceService;
        }

        private void InitializeWave()
        {
            var inputDevice = _deviceService.GetInputDevice(false);
            var outputDevice = _deviceService.GetOutputDevice(false, AppSettings.Instance.VoiceSettings.EarReturn);

            // 16-bit mono at the model rate, matching what the model takes in and gives back.
            _waveFormat = new WaveFormat(_modelSampleRate, 1);

            _waveIn = new WaveInEvent
            {
                DeviceNumber = inputDevice,
                WaveFormat = _waveFormat,
                BufferMilliseconds = _segMilliseconds, //一段数据长度，50
                NumberOfBuffers = 3
            };
            _waveIn.DataAvailable += WaveIn_DataAvailable;

            // When full, new samples are dropped instead of growing the buffer, so at most about a
            // second of audio is queued for playback.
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
                // The flag is the opposite of the main output's call, so the monitor can resolve
                // to another device.
                var secondaryOutputDevice = _deviceService.GetOutputDevice(false, !AppSettings.Instance.VoiceSettings.EarReturn);

                // Default buffer length, not the one second used for the main buffer.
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

            // Converts only the BytesRecorded part of the buffer.
            float[] floats = AudioHelper.ConvertToFloats(e.Buffer, e.BytesRecorded);

            // Dropped while _queue is null.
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
            // The first batch has no earlier output to fade from, so its selected clips play as
            // they are.
            if (_lastBuffer == null)
            {
                //第一次时没有缓存，直接取推理剪裁后的最后一段即可

                onlyPlayAudio = AudioHelper.GetClipsFromEnd(audio, _segPerBatchNum, task.PlayClips, _segLength);
            }
            else
            {
                //淡入淡出
                float[] oldBuffer = _lastBuffer.Skip((_segPerBatchNum - 1) * _segLength).ToArray();
                // oldBuffer above skips four segments of the previous output, e.g. 4 * 2000 = 8000
                // samples at 40000 Hz; newBuffer holds the clips chosen by PlayClips from the end
                // of this output.
                float[] newBuffer = AudioHelper.GetClipsFromEnd(audio, _segPerBatchNum, task.PlayClips, _segLength);

                onlyPlayAudio = AudioHelper.Fade(oldBuffer, newBuffer);
            }

            _lastBuffer = audio;//把原始的暂存起来

            byte[] pcmData = AudioHelper.FloatToPcm(onlyPlayAudio);

            _bufferedWaveProvider.AddSamples(pcmData, 0, pcmData.Length);

            // The monitor output gets exactly the bytes the main output got.
            if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryBufferedWaveProvider != null)
            {
                _secondaryBufferedWaveProvider.AddSamples(pcmData, 0, pcmData.Length);
            }
        }

        public Task StartAsync(VoiceItem item)
        {
            string path = Path.Combine(_folderService.GetOnnxFolder(), item.RealFileName);
            _modelSampleRate = item.AiInferSettings.AiInfer_SampleRate;

            // 250 / 50 = 5 segments per batch.
            _segPerBatchNum = _inferPerMs / _segMilliseconds;
            // The length of one capture chunk, e.g. 44100 * 50 / 1000 = 2205 samples.
            _segLength = _modelSampleRate * _segMilliseconds / 1000;

            // A new session fades its first batch against nothing, not the last session's output.
            _lastBuffer = null;
            _cts = new CancellationTokenSource();

            // Uses the CPU provider unless the configured infer type is CUDA; the GPU index is
            // requested either way.
            var device = AppSettings.Instance.DeviceSettings.AiInferType == AiInferType.CUDA ? MLExecutionProvider.CUDA : MLExecutionProvider.CPU;
            int deviceIndex = _deviceService.GetNvidiaGpuIndex();
            _queue = new OrderedInferenceQueue(
                              path,
                              _modelSampleRate,
                              _segPerBatchNum,
                              _inferPerMs,
                              device,
                              deviceIndex);

            // Devices are built after the queue exists, so the first captured chunk already has a
            // target.
            InitializeWave();


            _waveIn.StartRecording();
            _waveOut.Play();

            if (AppSettings.Instance.VoiceSettings.EarReturn && _secondaryWaveOut != null)
            {
                _secondaryWaveOut.Play();
            }

            // The queue starts only after capture and both outputs are running.
            _queue.Start();

            // Runs until _cts is cancelled; StartNew returns at the lambda's first await, so
            // StartAsync completes at once, and the loop sleeps 5 ms whenever no task is ready.
            Task.Factory.StartNew(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    // StopAsync sets _queue to null, so it is read once per pass; the loop idles
                    // until cancellation is seen.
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
                    // Removed first so capture stops feeding a queue that is being stopped.
                    _waveIn.DataAvailable -= WaveIn_DataAvailable;
                }

                _cts?.Cancel();
                // The queue is stopped after the playback loop is cancelled and before capture and
                // the outputs.
                _queue?.Stop();
                _waveIn?.StopRecording();
                _waveOut?.Stop();

                _secondaryWaveOut?.Stop();

                // Discards converted audio not yet played.
                _bufferedWaveProvider?.ClearBuffer();
                _secondaryBufferedWaveProvider?.ClearBuffer();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even if a stop step threw, so the devices are always disposed.
                _queue = null;
                _waveIn?.Dispose();
                _waveOut?.Dispose();
                _secondaryWaveOut?.Dispose();
            }
            await Task.Delay(100);
        }
    }
}
