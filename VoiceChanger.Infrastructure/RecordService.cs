/*
 * Records one input device to a 16 kHz, 16-bit mono WAV file with NAudio and raises a peak-volume
 * percentage for each captured buffer. Start opens the device and the file. Stop only asks NAudio
 * to stop; the RecordingStopped handler then closes the file, disposes the device and raises
 * RecordComplated.
 */
using NAudio.Wave;
using System;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Events;

namespace VoiceChanger.Infrastructure
{
    public class RecordService : IRecordService
    {
        #region 事件
        public event EventHandler<VolumeChangedEventArgs>? VolumeChanged;
        public event Action RecordComplated;

       
        #endregion

        private WaveFormat _waveFormat;
        private WaveInEvent _waveIn;
        private WaveFileWriter _writer;

        /// <summary>
        /// inputDevice is a WinMM device number, such as the one
        /// DeviceService.GetInputDevice(false) returns. The writer exists before StartRecording, so
        /// the first buffer always has a file to go to.
        /// </summary>
        public void Start(string outputFilePath, int inputDevice)
        {
            _waveFormat = new WaveFormat(rate: 16000, bits: 16, channels: 1);
                   
            _waveIn = new WaveInEvent
            {
                WaveFormat = _waveFormat,
                DeviceNumber = inputDevice
            };
            _waveIn.DataAvailable += OnDataAvailable;
            _waveIn.RecordingStopped += OnRecordingStopped;
            _writer = new WaveFileWriter(outputFilePath, _waveFormat);
            _waveIn.StartRecording();
        }
        public void Stop()
        {
            _waveIn?.StopRecording();
        }

        /// <summary>
        /// Each sample is two little-endian bytes, so the loop steps by 2. Example: a loudest
        /// sample of -16384 gives 16384 × 100 / 32767 ≈ 50.0, and -32768 gives just over 100.
        /// Flushing after each write keeps the WAV header up to date.
        /// </summary>
        public void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            if (_writer != null)
            {
                double maxAbsoluteValue = 0;
                for (int i = 0; i < e.BytesRecorded; i += 2)
                {
                    short sample = BitConverter.ToInt16(e.Buffer, i);
                    double analogValue = Math.Abs((int)sample);
                    if (analogValue > maxAbsoluteValue)
                        maxAbsoluteValue = analogValue;
                }
                double percentage = (maxAbsoluteValue * 100.0) / 32767.0;
                VolumeChanged?.Invoke(this, new VolumeChangedEventArgs(percentage));
                _writer.Write(e.Buffer, 0, e.BytesRecorded);
                _writer.Flush();
            }
        }

        /// <summary>
        /// Disposing the writer finalizes the WAV header. RecordComplated is raised even when an
        /// error stopped the recording; the error itself only goes to the console.
        /// </summary>
        public void OnRecordingStopped(object sender, StoppedEventArgs e)
        {
            _writer?.Dispose();
            _writer = null;
            _waveIn?.Dispose();
            _waveIn = null;
            RecordComplated?.Invoke();
            if (e.Exception != null)
            {
                Console.WriteLine("录音出错: " + e.Exception.Message);
            }
        }
    }
}
