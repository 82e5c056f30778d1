/*
 * Sample helpers shared by the voice changers, the recorder meters and the file pages: PCM16 and
 * float conversion, a frame noise gate, linear resampling, picking the newest clips of a batch,
 * crossfading two batches, peak level and moving a finished file into a folder.
 */
using System;
using System.IO;

namespace VoiceChanger.Infrastructure.Utils
{
    public static class AudioHelper
    {
        public static float[] ConvertToFloats(byte[] buffer, int bytesRecorded)
        {
            var samples = new float[bytesRecorded / 2];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = BitConverter.ToInt16(buffer, i * 2) / 32768f;
            return samples;
        }

        /// <summary>
        /// 噪声门：每 10 ms（16 kHz 下 160 点）一帧，均方根低于 threshold 的帧衰减到 reduction 倍，
        /// 增益在帧内线性过渡，避免咔哒声。
        /// </summary>
        public static void NoiseProcess(float[] audio, float threshold, float reduction)
        {
            const int frame = 160;
            float gain = 1f;
            for (int s = 0; s < audio.Length; s += frame)
            {
                int n = Math.Min(frame, audio.Length - s);
                double sum = 0;
                for (int i = 0; i < n; i++) sum += audio[s + i] * audio[s + i];
                float target = Math.Sqrt(sum / n) < threshold ? reduction : 1f;
                for (int i = 0; i < n; i++) audio[s + i] *= gain + (target - gain) * (i + 1) / n;
                gain = target;
            }
        }

        /// <summary>
        /// Resampled when the rates differ, then 16-bit little-endian PCM.
        /// </summary>
        public static byte[] ConvertToPcm16Bytes(float[] samples, int fromRate, int toRate) => FloatToPcm(Resample(samples, fromRate, toRate));

        /// <summary>
        /// Linear interpolation from one sample rate to another; the same array when they match.
        /// </summary>
        public static float[] Resample(float[] x, int from, int to)
        {
            if (from == to || x.Length == 0) return x;
            var y = new float[(int)((long)x.Length * to / from)];
            for (int i = 0; i < y.Length; i++)
            {
                double p = (double)i * from / to;
                int j = (int)p;
                y[i] = j + 1 < x.Length ? (float)(x[j] + (x[j + 1] - x[j]) * (p - j)) : x[j];
            }
            return y;
        }

        /// <summary>
        /// The last playClips segments of a batch of segPerBatchNum, capped at the batch and at the
        /// audio's length.
        /// </summary>
        public static float[] GetClipsFromEnd(float[] audio, int segPerBatchNum, int playClips, int segLength)
        {
            int length = Math.Min(audio.Length, Math.Min(playClips, segPerBatchNum) * segLength);
            var clips = new float[length];
            Array.Copy(audio, audio.Length - length, clips, 0, length);
            return clips;
        }

        /// <summary>
        /// The result has the new buffer's length; over the overlap the old buffer fades out while
        /// the new one fades in.
        /// </summary>
        public static float[] Fade(float[] oldBuffer, float[] newBuffer)
        {
            var result = (float[])newBuffer.Clone();
            int overlap = Math.Min(oldBuffer.Length, newBuffer.Length);
            for (int i = 0; i < overlap; i++)
            {
                float w = (float)(i + 1) / (overlap + 1);
                result[i] = oldBuffer[i] * (1 - w) + newBuffer[i] * w;
            }
            return result;
        }

        public static byte[] FloatToPcm(float[] samples)
        {
            var bytes = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; i++)
            {
                short v = (short)(Math.Max(-1f, Math.Min(1f, samples[i])) * short.MaxValue);
                bytes[i * 2] = (byte)v;
                bytes[i * 2 + 1] = (byte)(v >> 8);
            }
            return bytes;
        }

        /// <summary>
        /// Loudest PCM16 sample of the buffer as a percentage of full scale.
        /// </summary>
        public static float CalculatePeakVolume(byte[] buffer, int bytesRecorded)
        {
            int peak = 0;
            for (int i = 0; i + 1 < bytesRecorded; i += 2)
                peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(buffer, i)));
            return peak * 100f / 32768f;
        }

        /// <summary>
        /// Moves the file into the folder under its own name, replacing a file of that name.
        /// </summary>
        public static void Move(string file, string folder)
        {
            string target = Path.Combine(folder, Path.GetFileName(file));
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
                return;
            if (File.Exists(target))
                File.Delete(target);
            File.Move(file, target);
        }
    }
}
