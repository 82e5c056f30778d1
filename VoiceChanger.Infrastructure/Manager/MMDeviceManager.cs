/*
 * One Core Audio device enumerator for the whole app, so device lists and the endpoint
 * notification callback share it. It is created on first use.
 */
using NAudio.CoreAudioApi;

namespace VoiceChanger.Infrastructure.Manager
{
    public class MMDeviceManager
    {
        public static MMDeviceManager Instance { get; } = new MMDeviceManager();

        private MMDeviceEnumerator _deviceEnumerator;
        public MMDeviceEnumerator DeviceEnumerator => _deviceEnumerator ??= new MMDeviceEnumerator();
    }
}
