/*
 * Backs the settings page: it lists capture and render devices, keeps the chosen ones in the
 * shared DeviceSettings, and mirrors their endpoint master volumes into MicVolume and
 * SpeakerVolume. The Loaded command runs the setup in a fixed order: devices first, then the noise
 * presets, the virtual-card check, the volume read and the live level meter, because the later
 * steps read the devices that LoadDevices selects. Any DeviceSettings change saves the settings
 * and re-reads volumes and restarts the meter. The floating-window switch and the mic volume are
 * kept in step with the FloatVoiceHelp singleton in both directions, and the switch is persisted
 * in the registry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Torlavex.Analysis.Models;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Manager;
using VoiceChanger.GuiResources.Enum;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Views;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class SettingsViewModel : NavigationViewModel
    {
        #region Private Member
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceService _deviceService;
        private readonly IDialogService _dialogService;
        private readonly IAudioService _audioService;
        private readonly ISteamPlatformService _steamService;

        /// <summary>
        /// Selected device IDs captured at the start of each LoadDevices, so the selection survives
        /// clearing and refilling the lists.
        /// </summary>
        private string _selectedInputId;
        private string _selectedOutputId;
        /// <summary>
        /// Endpoints found by InitializeSysVolume; null while the selected device is missing or
        /// inactive, in which case volume changes touch only the properties.
        /// </summary>
        private MMDevice _micDeivce;
        private MMDevice _speakerDeivce;
        /// <summary>
        /// Capture used only for the level meter; it is replaced by each MonitorVolume call and
        /// torn down when the page is left.
        /// </summary>
        private WaveInEvent _waveIn;
        /// <summary>
        /// True while the page is shown; a device change made elsewhere then starts no meter.
        /// </summary>
        private bool _isPageShown;
        #endregion

        #region Public Properties
        [ObservableProperty]
        private SetCategory _selectedCategory = SetCategory.BaseSetting;


        [ObservableProperty]
        private bool _isOpenFloatWindow = true;
        
        [ObservableProperty]
        private bool _hasVirtualDevice;

        [ObservableProperty]
        private int _micVolume;

        [ObservableProperty]
        private int _speakerVolume;

        [ObservableProperty]
        private bool _processing;

        [ObservableProperty]
        private double _realVolume;

        [ObservableProperty]
        private bool _hasNvidiaGpu;

        [ObservableProperty]
        private bool _enableGpu;

        public ObservableCollection<AudioDeviceInfo> InputDevices { get; } = new();
        public ObservableCollection<AudioDeviceInfo> OutputDevices { get; } = new();
        public ObservableCollection<NoiseLevel> Noises { get; } = new();

        public AppSettings AppSettings { get; set; } = AppSettings.Instance;
        public DeviceSettings DeviceSettings { get; set; } = AppSettings.Instance.DeviceSettings;
        #endregion

        public SettingsViewModel(IEventAggregator eventAggregator, IDeviceService deviceService,
            IDialogService dialogService, IAudioService audioService, ISteamPlatformService steamService)
        {
            _eventAggregator = eventAggregator;
            _deviceService = deviceService;
            _dialogService = dialogService;
            _audioService = audioService;
            _steamService = steamService;
            DeviceSettings.SettingChanged += DeviceSettings_SettingChanged;
            SetUIData();
        }
        private void SetUIData()
        {
            // The registry holds "1" when the floating window is hidden, and anything else,
            // including an empty or missing value, means shown; OnIsOpenFloatWindowChanged writes
            // the same two values.
            var close = RegistryHelper.GetValue<string>(ConsTrans.Regist_float_Show, "", "");  //0:Ć®·Ĺłé    ´íĎó: Ł»¤ 1:Ňţ˛Ř
            if (!string.IsNullOrEmpty(close) && close.Equals("1"))
            {
                // The toolkit runs OnIsOpenFloatWindowChanged only when the value differs from the
                // current true, so a stored "1" writes "1" back and sends a setFloatWindow event
                // during construction.
                IsOpenFloatWindow = false;
                FloatVoiceHelp.Current.IsNoShowFloat = false;
            }
            else
            {
                IsOpenFloatWindow = true;
                FloatVoiceHelp.Current.IsNoShowFloat = true;
            }

            // Changes made from the floating window flow back here; setting the same value again
            // raises no change, so this does not loop with OnIsOpenFloatWindowChanged.
            FloatVoiceHelp.Current.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(FloatVoiceHelp.Current.IsNoShowFloat))
                {
                    IsOpenFloatWindow = FloatVoiceHelp.Current.IsNoShowFloat;
                }
                if (e.PropertyName == nameof(FloatVoiceHelp.Current.ChangeMircVoice))
                {
                    MicVolume = FloatVoiceHelp.Current.ChangeMircVoice;
                }
            };

        }
        #region Event Triggered
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_waveIn != null)
            {
                _waveIn.DataAvailable -= OnDataAvailable;
                _waveIn.StopRecording();
                _waveIn.Dispose();
                _waveIn = null;
            }
            _isPageShown = false;
            // Pairs with the Subscribe in OnNavigatedTo, so device change events only refresh the
            // lists while this page is shown.
            _eventAggregator.GetEvent<DeviceChangeEvent>().Unsubscribe(DeviceChange);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            _isPageShown = true;
            _eventAggregator.GetEvent<DeviceChangeEvent>().Subscribe(DeviceChange);
        }

        private void DeviceChange(bool value)
        {
            // Passes refresh=true to the service's device queries, unlike the Loaded and
            // refresh-button paths.
            LoadDevices(true);
        }

        [RelayCommand]
        private async Task Loaded()
        {
            // GPU state is read from DeviceSettings here, so the toggle reflects the saved
            // inference type each time the page loads.
            HasNvidiaGpu = _deviceService.HasNvidiaGpu();
            EnableGpu = DeviceSettings.AiInferType == AiInferType.CUDA;

            await LoadDevices();
            LoadNoises();

            HasVirtualDevice = _deviceService.VerifyVirtualSoundCard();

            // Must follow LoadDevices, which picks the DeviceSettings input and output that the
            // volume read and the meter use.
            InitializeSysVolume();
            MonitorVolume();
            AnalysisReport.AnalysisReportHelper.SendPageEvent("SettingPage", "visit", "", "");
        }

        private void DeviceSettings_SettingChanged()
        {
            // Every setting change is saved at once, then volumes and, while the page is shown, the
            // meter are rebound in case the selected device changed; Loaded restarts the meter
            // when the page is shown again.
            AppSettings.Instance.Save();

            InitializeSysVolume();
            if (_isPageShown) MonitorVolume();
        }

        [RelayCommand]
        private async Task Install()
        {
            try
            {
                Processing = true;
                // The install outcome is reported through GetInstallDescription before the lists
                // are reloaded, so a new virtual device appears in the lists and HasVirtualDevice
                // is re-checked.
                var installResult = _deviceService.InstallVirtualSoundCard();

                var installResultData = new CustomEventParams()
                {
                    ["state"] = _deviceService.GetInstallDescription(installResult)
                };
                AnalysisReport.AnalysisReportHelper.SendCustomDic("virtualSoundInstall", installResultData);
                await LoadDevices();
                HasVirtualDevice = _deviceService.VerifyVirtualSoundCard();
            }
            catch (Exception ex)
            {
                AnalysisReport.AnalysisReportHelper.SendCustomDic("virtualSoundInstall", new CustomEventParams()
                {
                    ["state"] = "error",
                    ["info"] = ex.Message
                });
            }
            finally
            {
                Processing = false;
            }
        }

        [RelayCommand]
        private async Task RefreshDevice()
        {
            try
            {
                Processing = true;
                await LoadDevices();
            }
            catch (Exception)
            {

            }
            finally
            {
                Processing = false;
            }
        }

        [RelayCommand]
        void Feedback()
        {
            var feedBackView = new FeedBackView();
            feedBackView.Owner = Application.Current.MainWindow;
            feedBackView.ShowDialog();
        }

        [RelayCommand]
        void ToggleGpuSwitch()
        {
            // The command reads EnableGpu after the toggle changed it, so false here means the
            // user just switched GPU off.
            if (!EnableGpu)
            {
                DeviceSettings.AiInferType = AiInferType.Cpu;
                return;
            }

            var hasPlugins = _steamService.CheckCudaInstalled();
            if (!hasPlugins)
            {
                // Without the add-on the toggle is forced back off and AiInferType stays as it
                // was; the dialog gets resource keys, and only OK opens the store page.
                EnableGpu = false;
                var Dialogpara = new DialogParameters()
                {
                    { "Key_Title", "Key_TitleTips" },
                    { "Key_Message", "Key_HasGpuNoDlcTips" },
                    { "Key_Confirm", "Key_HasGpuNoDlcConfirmTips" },
                };
                _dialogService.ShowDialog(nameof(MessageTipsView), Dialogpara, x =>
                {
                    if (x.Result == ButtonResult.OK)
                    {
                        _steamService.OpenSteamDlcView();
                    }
                });
                return;
            }
            DeviceSettings.AiInferType = AiInferType.CUDA;
        }
        #endregion

        private async Task LoadDevices(bool refresh = false)
        {
            // Null-conditional reads leave the cached ID null when nothing was selected, which
            // makes the lookups below fall back to the first device.
            _selectedInputId = DeviceSettings.InputDevice?.MMDeviceID;
            _selectedOutputId = DeviceSettings.OutputDevice?.MMDeviceID;

            var inputDevices = _deviceService.InputDevices(refresh).Where(x => !x.Hidden);
            var outputDevices = _deviceService.OutputDevices(refresh).Where(x => !x.Hidden);

            // The collections are bound to the view, so clearing and filling them, and setting the
            // selection, run on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                InputDevices.Clear();
                OutputDevices.Clear();

                InputDevices.AddRange(inputDevices);
                OutputDevices.AddRange(outputDevices);

                // Keeps the previous device when its ID is still listed, otherwise takes the first
                // entry; with an empty list the selection becomes null.
                DeviceSettings.InputDevice = InputDevices.FirstOrDefault(x => x.MMDeviceID == _selectedInputId) ?? InputDevices.FirstOrDefault();
                DeviceSettings.OutputDevice = OutputDevices.FirstOrDefault(x => x.MMDeviceID == _selectedOutputId) ?? OutputDevices.FirstOrDefault();
            });
        }

        private void LoadNoises()
        {
            Noises.Clear();
            var noises = new List<NoiseLevel>() {
                new NoiseLevel() { Index = 0, Display = LanguageHelper.GetValue("key_Noise_height"), Value=0.003f},
                new NoiseLevel() { Index = 1, Display = LanguageHelper.GetValue("key_Noise_comment"), Value=0.002f},
                new NoiseLevel() { Index = 2, Display = LanguageHelper.GetValue("key_Noise_lower"), Value=0.001f},
            };
            Noises.AddRange(noises);

            // Matches the saved preset by Index, because the objects are rebuilt on every load;
            // with no saved level or an unknown index it falls back to Noises[1], Index 1 with
            // Value 0.002.
            DeviceSettings.NoiseLevel = Noises.FirstOrDefault(x => x.Index == DeviceSettings.NoiseLevel?.Index) ?? Noises[1];
        }

        #region Volume

        /// <summary>
        /// ł»Ź¤żä
        /// </summary>
        public void InitializeSysVolume()
        {
            var enumerator = MMDeviceManager.Instance.DeviceEnumerator;

            // Assigns _micDeivce before setting MicVolume, so OnMicVolumeChanged writes the
            // rounded level straight back, e.g. 0.625 becomes 62 and then 0.62.
            _micDeivce = GetDevice(enumerator, DataFlow.Capture, DeviceSettings.InputDevice, out int micVolume);
            if (_micDeivce != null)
            {
                MicVolume = micVolume;
                FloatVoiceHelp.Current.MicVolume = MicVolume;
                // The floating window gets the same endpoint object, so both views change one
                // device's volume.
                FloatVoiceHelp.Current.MicDeivce = _micDeivce;//łőĘĽ»Ż·ÉąĚĂćĘÓ»°Ć÷¶ÔĎó
            }
           

            _speakerDeivce = GetDevice(enumerator, DataFlow.Render, DeviceSettings.OutputDevice, out int speakerVolume);
            if (_speakerDeivce != null) SpeakerVolume = speakerVolume;
        }

        private MMDevice GetDevice(MMDeviceEnumerator enumerator, DataFlow dataFlow, AudioDeviceInfo settingsDevice, out int volume)
        {
            volume = 0;
            // A missing selection or ID gives a null device and volume 0, and the callers then
            // leave their volume properties unchanged.
            if (settingsDevice == null || settingsDevice.MMDeviceID == null) return null;
            // Only active endpoints are searched, so a disabled or unplugged device yields null
            // even when its ID matches.
            var devices = enumerator.EnumerateAudioEndPoints(dataFlow, DeviceState.Active);
            var device = devices.FirstOrDefault(x => x.ID == settingsDevice.MMDeviceID);

            // The 0 to 1 scalar is scaled to 0 to 100 and rounded to nearest even: 0.625 gives
            // 62.5 and then 62.
            if (device != null) volume = Convert.ToInt16(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);

            return device;
        }

        partial void OnMicVolumeChanged(int value)
        {
            if (_micDeivce != null)
            {
                // Converts the 0 to 100 slider value back to the scalar, e.g. 50 becomes 0.5.
                _micDeivce.AudioEndpointVolume.MasterVolumeLevelScalar = value / 100f;
            }

            // Pushed to the floating window even when no endpoint was found, so both views show
            // the same number.
            FloatVoiceHelp.Current.MicVolume = value;
        }

        partial void OnSpeakerVolumeChanged(int value)
        {
            if (_speakerDeivce != null)
            {
                _speakerDeivce.AudioEndpointVolume.MasterVolumeLevelScalar = value / 100f;
            }
        }

        void MonitorVolume()
        {
            // The previous capture is stopped, unhooked and released before a new one is made,
            // because this runs on every load and every setting change.
            if (_waveIn != null)
            {
                _waveIn.StopRecording();
                _waveIn.DataAvailable -= OnDataAvailable;
                _waveIn.Dispose();
                _waveIn = null;
            }
           
            // With no selected input the meter stays off and RealVolume keeps its last value.
            if (DeviceSettings.InputDevice?.MMDeviceID == null) return;

            // Samples at 16 kHz mono, 16-bit by default, and opens the device by its NAudio index
            // rather than by its endpoint ID.
            _waveIn = new WaveInEvent()
            {
                WaveFormat = new WaveFormat(16000, 1),
                DeviceNumber = DeviceSettings.InputDevice.NAudioIndex
            };
            _waveIn.DataAvailable += OnDataAvailable;
            _waveIn.StartRecording();
        }

        private void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            // Runs on NAudio's capture callback for each buffer; only BytesRecorded bytes are
            // valid, and the peak is multiplied by 3 to drive the meter.
            var peakValue = AudioHelper.CalculatePeakVolume(e.Buffer, e.BytesRecorded);
            RealVolume = peakValue * 3;
        }

        /// <summary>
        /// ˛Ą·Ĺ˛âĘÔŁ¨łýČĄŔ˛°Č˛âĘÔŁ©ŁşłöĎÖµÄĎÖĘµĘäČë ŁşÓĂ»§ĘµĘ±µÄÓďŇôŁş»Ö¸´łÉłöÉůÓďŇôµÄÖµ
        /// </summary>
        public void PlayControlMusic(ControlMusicType ControlMusicType)
        {
            // Plays the feedback sound only when the type resolves to a non-empty path, and
            // nothing otherwise.
            if (!string.IsNullOrEmpty(UserAccountHelper.FeedBackMusicPath(ControlMusicType)))
            {
                string musicPath = UserAccountHelper.FeedBackMusicPath(ControlMusicType);
                _audioService.PlayFeedbackEffect(musicPath);
            }
        }
        
        partial void OnIsOpenFloatWindowChanged(bool value)
        {
            if (value)
            {
                RegistryHelper.SetValue<string>(ConsTrans.Regist_float_Show, "0", "");    //0:Ć®·Ĺłé    ´íĎó: Ł»¤ 1:Ňţ˛Ř
                AnalysisReport.AnalysisReportHelper.SendPageEvent("SettingPage", "setFloatWindow", "0", "");

            }
            else
            {
                RegistryHelper.SetValue<string>(ConsTrans.Regist_float_Show, "1", "");     //0:Ć®·Ĺłé    ´íĎó: Ł»¤ 1:Ňţ˛Ř
                AnalysisReport.AnalysisReportHelper.SendPageEvent("SettingPage", "setFloatWindow", "1", "");
            }

            // Setting the singleton raises its PropertyChanged, which sets IsOpenFloatWindow to
            // the same value and so changes nothing.
            FloatVoiceHelp.Current.IsNoShowFloat = value;
        }
            #endregion
    }
}
