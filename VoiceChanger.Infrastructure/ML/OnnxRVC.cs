/*
 * RVC voice conversion on ONNX Runtime. PrepareInferData resamples the audio to 16 kHz, takes
 * content features from the base encoder (OnnxConst.Vec762OnnxName beside the voice model, in
 * the NetOx folder), repeats each feature frame twice to reach 100 frames a second, estimates F0
 * per frame by autocorrelation, shifts it by the key in semitones and quantizes it to the coarse
 * pitch bins 1-255. InferData runs the voice model (inputs in order: phone, phone_lengths, pitch,
 * pitchf, ds, rnd; pitch and pitchf only for pitch models) and returns its audio at the model
 * rate, padded or cut to the input length.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VoiceChanger.Core.Constants;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Infrastructure.ML
{
    public class RvcInferData
    {
        public DenseTensor<float> Phone { get; set; }
        public DenseTensor<long> Pitch { get; set; }
        public DenseTensor<float> PitchF { get; set; }
        public int SpeakerId { get; set; }
        public bool UsePitch { get; set; }
        public int Length { get; set; }
    }

    public class OnnxRVC
    {
        private const int VecRate = 16000;
        private const int Hop = VecRate / 100;
        private const double F0Min = 50, F0Max = 1100;
        private readonly InferenceSession _vec;
        private readonly InferenceSession _model;
        private readonly Random _random = new Random();

        public OnnxRVC(string modelPath, MLExecutionProvider provider, int deviceIndex)
        {
            var options = new SessionOptions();
            if (provider == MLExecutionProvider.CUDA)
                options.AppendExecutionProvider_CUDA(deviceIndex);
            _vec = new InferenceSession(Path.Combine(Path.GetDirectoryName(modelPath), OnnxConst.Vec762OnnxName), options);
            _model = new InferenceSession(modelPath, options);
        }

        public RvcInferData PrepareInferData(float[] audio, int sampleRate, int speakerId, int f0UpKey, float voicedThreshold, bool usePitch)
        {
            var wav = AudioHelper.Resample(audio, sampleRate, VecRate);
            float[] feats;
            int frames, channels;
            using (var results = _vec.Run(new[] { NamedOnnxValue.CreateFromTensor(_vec.InputNames[0], new DenseTensor<float>(wav, new[] { 1, 1, wav.Length })) }))
            {
                var embed = results.First().AsTensor<float>();
                frames = embed.Dimensions[1];
                channels = embed.Dimensions[2];
                feats = embed.ToArray();
            }

            int t = frames * 2;
            var phone = new float[t * channels];
            for (int i = 0; i < t; i++)
                Array.Copy(feats, i / 2 * channels, phone, i * channels, channels);

            var pitchf = new float[t];
            var pitch = new long[t];
            double melMin = Mel(F0Min), melMax = Mel(F0Max), shift = Math.Pow(2, f0UpKey / 12.0);
            for (int i = 0; i < t; i++)
            {
                pitchf[i] = (float)(EstimateF0(wav, i * Hop, voicedThreshold) * shift);
                double mel = Mel(pitchf[i]);
                if (mel > 0) mel = (mel - melMin) * 254 / (melMax - melMin) + 1;
                pitch[i] = (long)Math.Round(Math.Min(255, Math.Max(1, mel)));
            }

            return new RvcInferData
            {
                Phone = new DenseTensor<float>(phone, new[] { 1, t, channels }),
                Pitch = new DenseTensor<long>(pitch, new[] { 1, t }),
                PitchF = new DenseTensor<float>(pitchf, new[] { 1, t }),
                SpeakerId = speakerId,
                UsePitch = usePitch,
                Length = audio.Length
            };
        }

        public float[] InferData(RvcInferData data)
        {
            int t = data.Phone.Dimensions[1];
            var rnd = new float[192 * t];
            for (int i = 0; i < rnd.Length; i++)
                rnd[i] = (float)(Math.Sqrt(-2 * Math.Log(1 - _random.NextDouble())) * Math.Cos(2 * Math.PI * _random.NextDouble()));

            var names = _model.InputNames;
            var inputs = new List<NamedOnnxValue>
            {
                NamedOnnxValue.CreateFromTensor(names[0], data.Phone),
                NamedOnnxValue.CreateFromTensor(names[1], new DenseTensor<long>(new long[] { t }, new[] { 1 }))
            };
            if (data.UsePitch)
            {
                inputs.Add(NamedOnnxValue.CreateFromTensor(names[2], data.Pitch));
                inputs.Add(NamedOnnxValue.CreateFromTensor(names[3], data.PitchF));
            }
            inputs.Add(NamedOnnxValue.CreateFromTensor(names[inputs.Count], new DenseTensor<long>(new long[] { data.SpeakerId }, new[] { 1 })));
            inputs.Add(NamedOnnxValue.CreateFromTensor(names[inputs.Count], new DenseTensor<float>(rnd, new[] { 1, 192, t })));

            var output = new float[data.Length];
            using (var results = _model.Run(inputs))
            {
                var audio = results.First().AsTensor<float>().ToArray();
                Array.Copy(audio, output, Math.Min(audio.Length, output.Length));
            }
            return output;
        }

        private static double Mel(double f0) => 1127 * Math.Log(1 + f0 / 700);

        /// <summary>
        /// Normalized autocorrelation over a 40 ms window centred on the frame; the first peak
        /// within 85% of the best lag between 1/1100 s and 1/50 s gives F0, 0 when the peak is
        /// below the threshold or the window is silent.
        /// </summary>
        private static double EstimateF0(float[] x, int center, float threshold)
        {
            const int window = 4 * Hop;
            int minLag = (int)(VecRate / F0Max), maxLag = (int)(VecRate / F0Min);
            int start = center - window / 2;
            float At(int i) => i >= 0 && i < x.Length ? x[i] : 0f;
            var r = new double[maxLag + 2];
            for (int lag = minLag; lag <= maxLag + 1; lag++)
            {
                double xy = 0, xx = 0, yy = 0;
                for (int n = start; n < start + window - lag; n++)
                {
                    float a = At(n), b = At(n + lag);
                    xy += a * b; xx += a * a; yy += b * b;
                }
                r[lag] = xx > 0 && yy > 0 ? xy / Math.Sqrt(xx * yy) : 0;
            }
            double best = r.Max();
            if (best <= 0 || best < threshold)
                return 0;
            for (int lag = minLag + 1; lag <= maxLag; lag++)
                if (r[lag] >= 0.85 * best && r[lag] >= r[lag - 1] && r[lag] >= r[lag + 1])
                    return (double)VecRate / lag;
            return 0;
        }
    }
}
