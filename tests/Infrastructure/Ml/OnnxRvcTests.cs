using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Constants;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using VoiceChanger.Infrastructure.ML;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Infrastructure.Voice.AiCuda;
using VoiceChanger.Infrastructure.Voice.AiModel;
using Xunit;

namespace VoiceChanger.Tests.Infrastructure
{
    // Models/*.onnx were made with python3-onnx (opset 13): encoder.onnx averages |source| over
    // 320-sample frames into embed [1,T,8]; voice.onnx takes the RVC inputs and spreads each
    // frame's mean feature over 400 samples of audio [1,1,400T].
    public class OnnxRvcTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vc-ml-" + Guid.NewGuid().ToString("N"));
        private string Voice => Path.Combine(_dir, "voice.onnx");

        public OnnxRvcTests()
        {
            var models = Path.Combine(Path.GetDirectoryName(typeof(OnnxRvcTests).Assembly.Location), "Models");
            Directory.CreateDirectory(_dir);
            File.Copy(Path.Combine(models, "encoder.onnx"), Path.Combine(_dir, OnnxConst.Vec762OnnxName));
            File.Copy(Path.Combine(models, "voice.onnx"), Voice);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void QueueTurnsEnqueuedChunksIntoOrderedOutput()
        {
            const int segLength = 2000; // 50 ms at 40 kHz, 4 segments a batch, as the CPU changer runs it
            var queue = new OrderedInferenceQueue(Voice, 40000, 4, 200, MLExecutionProvider.CPU, 0);
            queue.Start();
            for (int k = 0; k < 8; k++)
                queue.Enqueue(Enumerable.Repeat((k + 1) / 100f, segLength).ToArray());

            var played = new List<float>();
            var clock = Stopwatch.StartNew();
            while (played.Count < 8 * segLength && clock.ElapsedMilliseconds < 10000)
            {
                if (queue.TryDequeue(out var task))
                    played.AddRange(AudioHelper.GetClipsFromEnd(task.Output, 4, task.PlayClips, segLength));
                else
                    Thread.Sleep(5);
            }
            queue.Stop();

            Assert.Equal(8 * segLength, played.Count);
            for (int k = 0; k < 8; k++)
                Assert.Equal((k + 1) / 100f, played[k * segLength + segLength / 2], 4);
        }

        [Fact]
        public void QueueGoesOnAfterABatchTheModelRefuses()
        {
            var queue = new OrderedInferenceQueue(Voice, 40000, 4, 200, MLExecutionProvider.CPU, 0);
            queue.Start();
            // the first batch, taken after 200 ms, is two one-sample chunks: no sample at 16 kHz, so
            // the encoder refuses it
            queue.Enqueue(new float[1]);
            queue.Enqueue(new float[1]);
            Thread.Sleep(1000);
            for (int k = 0; k < 6; k++)
                queue.Enqueue(Enumerable.Repeat(0.05f, 2000).ToArray());

            InferenceTask task;
            var clock = Stopwatch.StartNew();
            while (!queue.TryDequeue(out task) && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(5);
            queue.Stop();

            Assert.NotNull(task);
            Assert.Equal(0.05f, task.Output[task.Output.Length - 1000], 4);
        }

        [Fact]
        public void AiChangersCutSegmentsAtTheModelRateAndStartWithoutTheLastOutput()
        {
            var settings = AppSettings.Instance.DeviceSettings;
            var oldInput = settings.InputDevice;
            settings.InputDevice = new AudioDeviceInfo();
            try
            {
                var item = new VoiceItem { RealFileName = "voice.onnx", AiInferSettings = new AiInferSettings { AiInfer_SampleRate = 44100 } };
                foreach (IVoiceChanger changer in new IVoiceChanger[] { new AiModelVoiceChanger(new FolderService(), new DeviceService()), new CudaVoiceChanger(new FolderService(), new DeviceService()) })
                {
                    FieldInfo Field(string name) => changer.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                    // the output of the session before
                    Field("_lastBuffer").SetValue(changer, new float[8820]);
                    // the start stops here at Windows audio (winmm), or for CUDA at the GPU query (WMI)
                    Assert.NotNull(Record.Exception(() => changer.StartAsync(item).Wait()));
                    // 50 ms at 44.1 kHz, the length of a captured chunk
                    Assert.Equal(2205, Field("_segLength").GetValue(changer));
                    Assert.Null(Field("_lastBuffer").GetValue(changer));
                }
            }
            finally { settings.InputDevice = oldInput; }
        }

        [Fact]
        public void PrepareEstimatesPitchShiftsItByKeyAndQuantizesIt()
        {
            var rvc = new OnnxRVC(Voice, MLExecutionProvider.CPU, 0);
            var audio = new float[8000]; // 200 ms at 40 kHz: silence, then a 200 Hz tone from 100 ms
            for (int i = 4000; i < audio.Length; i++)
                audio[i] = 0.5f * (float)Math.Sin(2 * Math.PI * 200 * i / 40000);

            var plain = rvc.PrepareInferData(audio, 40000, 0, 0, 0.5f, true);
            var octaveUp = rvc.PrepareInferData(audio, 40000, 0, 12, 0.5f, true);

            // 100 frames a second: frame 3 is silent, frame 15 inside the tone.
            Assert.Equal(0f, plain.PitchF[0, 3]);
            Assert.Equal(1L, plain.Pitch[0, 3]);
            Assert.Equal(200f, plain.PitchF[0, 15], 1);
            Assert.Equal(54L, plain.Pitch[0, 15]);
            Assert.Equal(400f, octaveUp.PitchF[0, 15], 1);
            Assert.Equal(112L, octaveUp.Pitch[0, 15]);
        }
    }
}
