/*
 * Core Audio endpoint callback: publishes DeviceChangeEvent with true when a device arrives or
 * becomes active and false when one is removed or leaves the active state.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Prism.Events;
using VoiceChanger.Core.Events;

namespace VoiceChanger.Infrastructure.Utils
{
    public class AudioDeviceNotificationClient : IMMNotificationClient
    {
        private readonly IEventAggregator _eventAggregator;

        public AudioDeviceNotificationClient(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState) => Publish(newState == DeviceState.Active);
        public void OnDeviceAdded(string pwstrDeviceId) => Publish(true);
        public void OnDeviceRemoved(string deviceId) => Publish(false);
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId) { }
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }

        private void Publish(bool attached) => _eventAggregator.GetEvent<DeviceChangeEvent>().Publish(attached);
    }
}
