/*
 * Backs the device setup dialog. It fills the microphone and speaker lists from the device service
 * and preselects the system default endpoints. On save it writes the chosen pair and the noise
 * flag to the shared app settings. The constructor subscribes to DeviceChangeEvent and
 * OnDialogClosed drops that subscription; while the dialog is alive, each device change rebuilds
 * both lists and keeps the saved selections by device ID. The Load command must run first to fill
 * the lists, and FirstPage switches between the two pages the commands move across.
 */
using CommunityToolkit.Mvvm.Input;
using NAudio.CoreAudioApi;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Manager;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Pay.View;
using Prism.Events;
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class DevicePresetViewModel : ViewModelBase, IDialogAware
    {
        private readonly IDeviceService _deviceService;
        private readonly IEventAggregator _eventAggregator;

        private static AudioDeviceNotificationClient _client;
        /// <summary>
        /// Device IDs read from the saved settings before a reload, so the old selection can be
        /// found again in the rebuilt lists.
        /// </summary>
        private string _selectedInputId;
        private string _selectedOutputId;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
            _eventAggregator.GetEvent<DeviceChangeEvent>().Unsubscribe(DeviceChange);
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

        public string Title => "DevicePresetView";

        public event Action<IDialogResult> RequestClose;

        public ObservableCollection<AudioDeviceInfo> InputDevices { get; } = new ObservableCollection<AudioDeviceInfo>();

        public ObservableCollection<AudioDeviceInfo> OutputDevices { get; } = new ObservableCollection<AudioDeviceInfo>();

        /// <summary>
        /// True shows the first page; GotoSecondPage and GotoFirstPage flip it.
        /// </summary>
        [ObservableProperty]
        private bool _firstPage = true;

        [ObservableProperty]
        AudioDeviceInfo _inputDevice;

        [ObservableProperty]
        AudioDeviceInfo _outputDevice;

        [ObservableProperty]
        bool _enableNoise;

        public DevicePresetViewModel(IDeviceService deviceService, IEventAggregator eventAggregator)
        {
            _deviceService = deviceService;
            _eventAggregator = eventAggregator;

            _eventAggregator.GetEvent<DeviceChangeEvent>().Subscribe(DeviceChange);
        }

        /// <summary>
        /// The event's bool payload is ignored; every device change forces a refreshed reload.
        /// </summary>
        private void DeviceChange(bool obj)
        {
            ReLoadDevices(true);
        }

        [RelayCommand]
        private async Task Load()
        {
            // Hidden devices are left out of both lists here and in every reload.
            InputDevices.AddRange(_deviceService.InputDevices().Where(x => !x.Hidden));
            OutputDevices.AddRange(_deviceService.OutputDevices().Where(x => !x.Hidden));

            await Task.Run(() =>
            {
                MMDeviceEnumerator enumerator = MMDeviceManager.Instance.DeviceEnumerator;
                // A machine with no microphone or no speaker has no default endpoint for it.
                MMDevice captureDefault = enumerator.HasDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia) ? enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia) : null,
                                        renderDefault = enumerator.HasDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia) ? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia) : null;

                // An entry matches when its Name contains the default endpoint's friendly name,
                // and entries with a null Name never match. With no match the first entry is used,
                // and on an empty list nothing is selected.
                var input = InputDevices.FirstOrDefault(x => captureDefault != null && (x.Name?.Contains(captureDefault.DeviceFriendlyName) ?? false)) ?? InputDevices.FirstOrDefault();
                var output = OutputDevices.FirstOrDefault(x => renderDefault != null && (x.Name?.Contains(renderDefault.DeviceFriendlyName) ?? false)) ?? OutputDevices.FirstOrDefault();

                // The selection properties raise change notifications for bound controls, so they
                // are set through the dispatcher rather than inside the worker task.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    InputDevice = input;
                    OutputDevice = output;
                });
            });
        }

        [RelayCommand]
        private void GotoSecondPage()
        {
            FirstPage = false;
        }

        [RelayCommand]
        private void GotoFirstPage()
        {
            // Going back to the first page is refused until both an input and an output device are
            // chosen.
            if (InputDevice == null || OutputDevice == null)
                return;

            FirstPage = true;

        }

        [RelayCommand]
        private void Save()
        {
            // Only Save copies the page selections into AppSettings; Close leaves the settings
            // untouched.
            AppSettings.Instance.DeviceSettings.InputDevice = InputDevice;
            AppSettings.Instance.DeviceSettings.OutputDevice = OutputDevice;
            AppSettings.Instance.DeviceSettings.EnableNoise = EnableNoise;

            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        private void ReLoadDevices(bool refresh = false)
        {
            // The IDs come from the saved settings, not from the on-screen selection, so an
            // unsaved choice made in the dialog is replaced by the saved one after a device
            // change.
            _selectedInputId = AppSettings.Instance.DeviceSettings.InputDevice?.MMDeviceID;
            _selectedOutputId = AppSettings.Instance.DeviceSettings.OutputDevice?.MMDeviceID;

            // The device service is queried here with refresh set. The Hidden filter is lazy and
            // runs when AddRange enumerates it on the UI thread.
            var inputDevices = _deviceService.InputDevices(refresh).Where(x => !x.Hidden);
            var outputDevices = _deviceService.OutputDevices(refresh).Where(x => !x.Hidden);

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    InputDevices.Clear();
                    OutputDevices.Clear();
                    InputDevices.AddRange(inputDevices);
                    OutputDevices.AddRange(outputDevices);

                    // A device whose ID is still listed is reselected; otherwise the first listed
                    // device takes its place, so unplugging the saved device selects whichever one
                    // now comes first. Unlike the page selections, this writes to AppSettings at
                    // once, without waiting for Save. An empty list selects no device.
                    AppSettings.Instance.DeviceSettings.InputDevice = InputDevices.FirstOrDefault(x => x.MMDeviceID == _selectedInputId) ?? InputDevices.FirstOrDefault();
                    AppSettings.Instance.DeviceSettings.OutputDevice = OutputDevices.FirstOrDefault(x => x.MMDeviceID == _selectedOutputId) ?? OutputDevices.FirstOrDefault();

                    InputDevice = AppSettings.Instance.DeviceSettings.InputDevice;
                    OutputDevice = AppSettings.Instance.DeviceSettings.OutputDevice;
                }
                catch (Exception)
                {

                    throw;
                }

            });
        }

        [RelayCommand]
        private void ContactService()
        {
            // Opens the support window modally, so the command returns only after that window
            // closes.
            var contactView = new ContactServiceView();
            // 只有当主窗口存在时才设置Owner
            if (Application.Current.MainWindow != null)
            {
                contactView.Owner = Application.Current.MainWindow;
                contactView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                contactView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            contactView.ShowDialog();
        }
    }
}
