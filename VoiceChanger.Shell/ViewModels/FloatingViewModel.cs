/*
 * Keeps the floating panel in step with the shared FloatVoiceHelp.Current state, and drives voice
 * changing, microphone volume and closing from it. The constructor reads the starting voice,
 * volume and capture device through ShowControlInitData. It then subscribes to
 * FloatVoiceHelp.Current property changes, so later updates flow into this view model's observable
 * properties. Input levels become dot opacities in DotOpacities, and the stop path resets them.
 * Commands toggle voice input through the shared VoiceChangerViewModel, and closing choices are
 * stored in the registry.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NAudio.CoreAudioApi;
using Prism.Events;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Manager;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Views;
using Prism.Regions;
using System.Linq;

namespace VoiceChanger.Shell.ViewModels
{
    /// <summary>
    /// 悬浮窗体
    /// </summary>
    public partial class FloatingViewModel : NavigationViewModel
    {
        /// <summary>
        /// Holds one opacity per meter dot. The constructor fills it with DotCount entries, and the
        /// meter code indexes it from 0 to DotCount-1, so it must keep that size.
        /// </summary>
        public ObservableCollection<double> DotOpacities { get; } = new();
        protected readonly IEventAggregator _eventAggregator;
        private VoiceChangerViewModel _voiceChangerVm;
        private readonly VoiceChangerManager _voiceChanger;
        private readonly IRegionManager _regionManager;
        private const int DotCount = 9;
        /// <summary>
        /// Capture device whose endpoint volume the slider writes to; null when the configured
        /// input device is not found among active endpoints.
        /// </summary>
        private MMDevice _micDeivce;
        public FloatingViewModel()
        {
        }

        public FloatingViewModel( IEventAggregator eventAggregator,
            VoiceChangerViewModel voiceChangerVm, VoiceChangerManager voiceChangerManager, IRegionManager RegionManager)
        {
            _eventAggregator = eventAggregator;
            _voiceChangerVm = voiceChangerVm;
            _voiceChanger = voiceChangerManager;

            _regionManager = RegionManager;
            ShowControlInitData();
            // Property names are compared as strings, so they must match the names that
            // FloatVoiceHelp raises exactly.
            FloatVoiceHelp.Current.PropertyChanged += (s, e) =>
           {
               if (e.PropertyName == "RealTimeCurrentVoice")
               {
                   CurrentVoiceItem = FloatVoiceHelp.Current.RealTimeCurrentVoice;
               }
               if (e.PropertyName == "MicVolume")
               {
                   MicVolume = FloatVoiceHelp.Current.MicVolume;
               }
               if (e.PropertyName == "VoiceVolumeInput")
               {
                   VolumeLevel = FloatVoiceHelp.Current.VoiceVolumeInput;
               }
               if (e.PropertyName == "MicDeivce")
               {
                   _micDeivce = FloatVoiceHelp.Current.MicDeivce;
               }

               if (e.PropertyName == "IsStop")
               {
                   IsStop = FloatVoiceHelp.Current.IsStop;
                   // On a stop the meter is reset at once, because OnVolumeLevelChanged ignores
                   // level updates while IsStop is true.
                   if (IsStop)
                   {
                       CleanInputAnamtion();
                   }
               }
           };

            for (int i = 0; i < DotCount; i++)
                DotOpacities.Add(0.2);
        }
        public void ShowControlInitData()
        {
            CurrentVoiceItem = FloatVoiceHelp.Current.RealTimeCurrentVoice;
            MicVolume = FloatVoiceHelp.Current.MicVolume;
            var enumerator = MMDeviceManager.Instance.DeviceEnumerator;
            // volMic receives the device volume as a percentage from 0 to 100.
            _micDeivce = GetDevice(enumerator, DataFlow.Capture, AppSettings.Instance.DeviceSettings.InputDevice, out var volMic);
            // Only a found device overwrites the shared volume; otherwise the value read from
            // FloatVoiceHelp above stays.
            if (_micDeivce != null)
            {
                FloatVoiceHelp.Current.MicVolume = volMic;
                MicVolume = volMic;
                FloatVoiceHelp.Current.MicVolume = MicVolume;
                FloatVoiceHelp.Current.MicDeivce = _micDeivce;
            }
            VoiceChanageStatue = _voiceChanger.IsRunning;

        }

        /// <summary>
        /// 根据硬件ID查找设备
        /// </summary>
        private MMDevice GetDevice(MMDeviceEnumerator enumerator, DataFlow dataFlow, AudioDeviceInfo? settingsDevice, out int volume)
        {
            volume = 0;
            // With no saved device ID there is no lookup, and the volume stays 0.
            if (settingsDevice?.MMDeviceID == null) return null;
            MMDeviceCollection devices = enumerator.EnumerateAudioEndPoints(dataFlow, DeviceState.Active);
            var device = devices.FirstOrDefault(x => x.ID == settingsDevice.MMDeviceID);
            // Turns the 0.0 to 1.0 scalar into a percentage; for example 0.456 gives 45.6, which
            // Convert rounds to 46.
            if (device != null) volume = Convert.ToInt16(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
            return device;
        }

        [ObservableProperty]
        private bool _voiceLoading;
        [ObservableProperty]
        private bool _isStop;
        [ObservableProperty]
        private double _volumeLevel;
        [ObservableProperty]
        private int _micVolume;
        [ObservableProperty]
        private bool _voiceChanageStatue;
        [ObservableProperty]
        private VoiceItem _currentVoiceItem;
        [ObservableProperty]
        private bool _isCloseNeedAsk;
        [ObservableProperty]
        private bool _isAsk;
        partial void OnVolumeLevelChanged(double value)
        {
            try
            {
                if (!IsStop)
                {
                    // The level is divided by 20, scaled to nine dots and truncated. A level of 10
                    // gives 0.5 and then 4.5, so the first four dots target 1.0 and the rest 0.2.
                    // A level of 20 or more lights all nine.
                    double volume = value / 20d;
                    int activeDots = (int)(volume * DotCount);

                    for (int i = 0; i < DotCount; i++)
                    {
                        double target = i < activeDots ? 1.0 : 0.2;
                        // Each update moves a dot 60% of the way toward its target, so a dot at
                        // 0.2 aiming for 1.0 goes to 0.68 and then 0.872. This gives a smooth fade
                        // instead of a jump.
                        DotOpacities[i] += (target - DotOpacities[i]) * 0.6;
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        [RelayCommand]
        private async void OpenOrClose()
        {
            try
            {
                VoiceLoading = true;
                // The setting receives the state from before the toggle, then the local switch
                // flips, and then the shared view model's ToggleVoiceInputExtentAction is awaited
                // with false.
                AppSettings.Instance.VoiceSettings.VoiceInput = VoiceChanageStatue;
                VoiceChanageStatue = !VoiceChanageStatue;
                await _voiceChangerVm.ToggleVoiceInputExtentAction(false);
                // After the await, the loading flag is copied from the shared view model.
                VoiceLoading = _voiceChangerVm.VoiceLoading;
                CleanInputAnamtion();
            }
            catch (Exception e)
            {
                // A failed toggle puts the switch back to what the voice changer is doing.
                VoiceChanageStatue = _voiceChanger.IsRunning;
                VoiceLoading = _voiceChangerVm.VoiceLoading;
            }
        }
        /// <summary>
        /// Sets every dot back to the dimmed 0.2 opacity.
        /// </summary>
        private void CleanInputAnamtion()
        {
            try
            {
                for (int i = 0; i < 20; i++)
                {
                    double volume = 0d;
                    int activeDots = (int)(volume * DotCount);
                    for (int j = 0; j < DotCount; j++)
                    {
                        DotOpacities[j] = 0.2;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        [RelayCommand]
        private async void ShowMain()
        {
            if (Application.Current is App app)
            {
                app.ShowHomeView();
                bool IsRealAndSound = IsInRealAndSoundView();
                // After the main window opens, voice changing is stopped only if it is on and the
                // active main view is neither the real-time view nor the sound library view.
                if (!IsRealAndSound && VoiceChanageStatue)
                {
                    VoiceLoading = true;
                    await _voiceChanger.StopAsync();
                    VoiceLoading = _voiceChangerVm.VoiceLoading;
                    CleanInputAnamtion();
                }
            }
        }
        /// <summary>
        /// 判断当前界面在那个区域，是否是我们需要的区域
        /// </summary>
        private bool IsInRealAndSoundView()
        {
            // Checks the first active view in MainContentRegion; an empty region yields null, so
            // the result is false.
            var currentView = _regionManager.Regions["MainContentRegion"].ActiveViews.FirstOrDefault();

            if (currentView is RealTimeVoiceChangeView)
            {
               return true;
            }
            else if (currentView is SoundLibraryView)
            {
                return true;
            }
            else
                return false;
        }
        [RelayCommand]
        private void CloseFloat()
        {
            // A stored "1" means the user chose not to be asked, so the panel hides directly. Any
            // other value, including a missing one, sets IsAsk so the confirmation is shown.
            string AskShow = RegistryHelper.GetValue<string>(ConsTrans.Regist_float_AskShow, "", "");
            if (!string.IsNullOrEmpty(AskShow) && AskShow.Equals("1"))
            {
                IsAsk = false;
                if (App.spriteWindow != null)
                {
                    App.spriteWindow.WindowHide();
                }
            }
            else
            {
                IsAsk = true;
            }
        }

        /// <summary>
        /// Persists the choice that CloseFloat reads: "1" when it is set, an empty string when it
        /// is cleared.
        /// </summary>
        partial void OnIsCloseNeedAskChanged(bool value)
        {
            if (value)
            {
                RegistryHelper.SetValue<string>(ConsTrans.Regist_float_AskShow, "1");
            }
            else
            {
                RegistryHelper.SetValue<string>(ConsTrans.Regist_float_AskShow, "");
            }
        }
        [RelayCommand]
        private void NextOpen()
        {
            // Stores "0", marks the shared state so the panel stays hidden, and then hides it as
            // the shortcut key would.
            RegistryHelper.SetValue<string>(ConsTrans.Regist_float_Show, "0");
            FloatVoiceHelp.Current.IsNoShowFloat = true;

            UserAccountHelper.HideFloatWindow(fromShortcutKey: true);
        }
        [RelayCommand]
        private void DirectClose()
        {
            // Stores "1" and clears the hidden flag, so the panel is hidden only for now.
            RegistryHelper.SetValue<string>(ConsTrans.Regist_float_Show, "1");
            FloatVoiceHelp.Current.IsNoShowFloat = false;
            if (App.spriteWindow != null)
            {
                App.spriteWindow.WindowHide();
            }
        }
        /// <summary>
        /// 修改设备的值
        /// </summary>
        public async Task changeVoiceValuAsync(int volume)
        {
            try
            {
                // Local and shared volumes are updated before the device is touched, so the UI
                // follows the slider even when no device exists.
                MicVolume = volume;
                FloatVoiceHelp.Current.ChangeMircVoice = volume;
                if (_micDeivce != null)
                {
                    // Converts the percentage to a scalar; for example 75 becomes 0.75.
                    _micDeivce.AudioEndpointVolume.MasterVolumeLevelScalar = volume / 100f;
                }
                else
                {
                    // With no capture device, the main window is shown with a device toast, and
                    // voice changing is stopped under the same view rule as ShowMain.
                    if (Application.Current is App app)
                    {
                        app.ShowHomeView();
                        app.mainWindow.ShowDeviceToast();
                        bool IsRealAndSound = IsInRealAndSoundView();
                        if (!IsRealAndSound && VoiceChanageStatue)
                        {
                            VoiceLoading = true;
                            await _voiceChanger.StopAsync();
                            VoiceLoading = _voiceChangerVm.VoiceLoading;
                            CleanInputAnamtion();
                        } 
                    }
                }
            }
            catch (Exception e)
            {
                VoiceLoading = _voiceChangerVm.VoiceLoading;
            }
        }
    }
}
