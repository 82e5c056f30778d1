/*
 * Drives the main voice-changer screen: commands turn live voice changing and in-ear monitoring on
 * and off, play or pause a chosen sound effect, and start or stop ambient background audio through
 * the shared audio service. Voice and sound-effect selections arrive as aggregator events and are
 * applied on the thread pool. Level readings from the voice changer are pushed onto two
 * fixed-length meter collections on the UI thread. A per-frame rendering hook publishes the
 * progress of the tracked sound effect, and a playback-stopped handler ends that tracking. Device
 * lists are rebuilt on load, on device attach or detach, and after the virtual sound card appears,
 * keeping earlier choices where they still exist.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Exceptions;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Tools;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class VoiceChangerViewModel : NavigationViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly VoiceChangerManager _voiceChanger;
        private readonly IAudioService _audioService;
        private readonly IDeviceService _deviceService;
        private readonly IFolderService _folderService;

        /// <summary>
        /// Removes the handlers added in OnNavigatedTo, so device and install events stop reaching
        /// this screen while another view is shown.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<DeviceChangeEvent>().Unsubscribe(DeviceStateChange);
            _eventAggregator.GetEvent<VirtualCardInstallComplateEvent>().Unsubscribe(VirtualCardInstallComplate);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<DeviceChangeEvent>().Subscribe(DeviceStateChange);
            _eventAggregator.GetEvent<VirtualCardInstallComplateEvent>().Subscribe(VirtualCardInstallComplate);
        }

        /// <summary>
        /// Both settings objects are the shared AppSettings instances, so changes made through them
        /// are seen by all other code that reads AppSettings.Instance.
        /// </summary>
        public VoiceSettings VoiceSettings { get; } = AppSettings.Instance.VoiceSettings;

        public DeviceSettings DeviceSettings { get; } = AppSettings.Instance.DeviceSettings;

        /// <summary>
        /// Meter history for the input level. It always holds MaxQueueLength entries, with the
        /// newest at index 0 and the oldest dropped from the end.
        /// </summary>
        public ObservableCollection<double> InputBarValues { get; } = new ObservableCollection<double>();

        public ObservableCollection<double> OutputBarValues { get; } = new ObservableCollection<double>();

        public ObservableCollection<VoiceChanger.Core.Models.AudioDeviceInfo> InputDevices { get; } = new ObservableCollection<VoiceChanger.Core.Models.AudioDeviceInfo>();
        public ObservableCollection<VoiceChanger.Core.Models.AudioDeviceInfo> OutputDevices { get; } = new ObservableCollection<VoiceChanger.Core.Models.AudioDeviceInfo>();

        /// <summary>
        /// The sound effect whose progress is being reported. It is null when nothing is tracked,
        /// which makes the per-frame progress update a no-op.
        /// </summary>
        private SoundEffectPlayItem _soundPlayItem;

        private BgMusicPlayItem _bgMusicPlayItem;

        /// <summary>
        /// Number of bars in each level meter, and the number of zero samples ClearVolume pushes to
        /// empty one.
        /// </summary>
        private const int MaxQueueLength = 40;

        [ObservableProperty]
        private AmbientSound _seleBGMusicModel;

        [ObservableProperty]
        private ObservableCollection<AmbientSound> _bgMusicList = new ObservableCollection<AmbientSound>();

        [ObservableProperty]
        private bool _isPopupOpen = false;

        /// <summary>
        /// Result of the last virtual sound card check. Here it is only sent as part of the
        /// analytics events.
        /// </summary>
        private bool _virtualState = false;

        public VoiceChangerViewModel(
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            VoiceChangerManager voiceChanger,
            IAudioService audioService,
            IDeviceService deviceService,
            IFolderService folderService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _voiceChanger = voiceChanger;
            _audioService = audioService;
            _deviceService = deviceService;
            _folderService = folderService;

            // Selection handlers run on the thread pool, so switching voices or loading an effect
            // does not block whoever publishes the event.
            _eventAggregator.RegisterVoiceChange(item =>
            {
                Task.Run(() => SetVoiceItemAsync(item));
            });

            _eventAggregator.RegisterSoundEffectChange(item =>
            {
                Task.Run(() => SetSoundEffect(item));
            });

            // Pre-fills both meters with silent bars, so each collection starts at MaxQueueLength
            // and every later update only shifts values.
            for (int i = 0; i < MaxQueueLength; i++)
            {
                InputBarValues.Add(0);
                OutputBarValues.Add(0);
            }

            // The rendering hook fires once per WPF frame and drives sound-effect progress. The
            // other handlers receive playback end and level readings.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            _audioService.PlaybackStopped += AudioService_PlaybackStopped;
            _voiceChanger.VolumeInputChanged += VoiceChanger_VolumeInputChanged;
            _voiceChanger.VolumeOutputChanged += VoiceChanger_VolumeOutputChanged;
        }

        /// <summary>
        /// Level readings may arrive off the UI thread, so the value is captured and the collection
        /// is changed through the dispatcher. With 40 entries, a new value pushes the one at index
        /// 39 out. The floating display also receives the latest input level.
        /// </summary>
        private void VoiceChanger_VolumeInputChanged(object sender, VolumeChangedEventArgs e)
        {
            double newValue = e.Value;
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (InputBarValues.Count >= MaxQueueLength)
                    InputBarValues.RemoveAt(InputBarValues.Count - 1);
                InputBarValues.Insert(0, newValue);
                VoiceChanger.Shell.Help.FloatVoiceHelp.Current.VoiceVolumeInput = newValue;
            }));
        }

        private void VoiceChanger_VolumeOutputChanged(object sender, VolumeChangedEventArgs e)
        {
            double newValue = e.Value;
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (OutputBarValues.Count >= MaxQueueLength)
                    OutputBarValues.RemoveAt(OutputBarValues.Count - 1);
                OutputBarValues.Insert(0, newValue);
            }));
        }

        private Stopwatch _stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Runs every rendered frame but publishes at most once per 40 ms. Progress is the played
        /// share as a whole percent: 12 s into a 48 s clip gives 12 / 48 * 100 = 25. The tracked
        /// item is read once, since other threads may clear the field meanwhile.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            var soundPlayItem = _soundPlayItem;
            if (soundPlayItem == null) return;
            if (_stopwatch.ElapsedMilliseconds < 40) return;

            int progress = (int)(_audioService.CurrentTime.TotalSeconds / _audioService.Duration.TotalSeconds * 100);
            soundPlayItem.Progress = progress;
            _eventAggregator.UpdateSoundPlayProgress(soundPlayItem);
            _stopwatch.Restart();
        }

        /// <summary>
        /// Runs when the audio service stops playing. A tracked effect is reported at 100 before
        /// tracking ends, and the playing flag is cleared in both branches so the play control
        /// resets.
        /// </summary>
        private void AudioService_PlaybackStopped()
        {
            _audioService?.Stop();

            if (_soundPlayItem == null)
            {
                SoundEffectPlaying = false;
                return;
            }

            _soundPlayItem.Progress = 100;
            _eventAggregator.UpdateSoundPlayProgress(_soundPlayItem);
            _soundPlayItem = null;
            SoundEffectPlaying = false;
        }

        /// <summary>
        /// Does nothing unless device detection is enabled. An attached device only refreshes the
        /// lists. A detached device first stops voice changing. Whatever StopAsync does, the
        /// finally block then marks voice input off and rebuilds the lists, so the selection falls
        /// back to the first listed device when the chosen one is gone.
        /// </summary>
        private async void DeviceStateChange(bool value)
        {
            if (!DeviceSettings.DeviceDetection) return;

            string msg = value ? LanguageHelper.GetValue("Key_Device_Attached") : LanguageHelper.GetValue("Key_Device_Detached");

            if (value)
            {
                LoadDevices(true);
                MsgHelper.ShowInfo(msg, true);
                return;
            }
            try
            {
                await _voiceChanger.StopAsync();
            }
            catch (Exception) { }
            finally
            {
                AppSettings.Instance.VoiceSettings.VoiceInput = false;
                LoadDevices(true);
                MsgHelper.ShowInfo(msg, true);
            }
        }

        /// <summary>
        /// Runs when the view loads. Device enumeration is moved to the thread pool, and
        /// LoadDevices sends the collection changes back to the UI thread.
        /// </summary>
        [RelayCommand]
        private async Task Loaded()
        {
            GetBGMusicData();
            await Task.Run(() => LoadDevices());
        }

        /// <summary>
        /// If the card is present at once, detection is switched on. Otherwise a background loop
        /// waits 5 s, then checks every 500 ms for up to one minute. On success it refreshes the
        /// device lists before enabling detection; if the card never appears, detection is left as
        /// it was.
        /// </summary>
        private void VirtualCardInstallComplate()
        {
            _virtualState = _deviceService.VerifyVirtualSoundCard();
            if (_virtualState)
            {
                DeviceSettings.DeviceDetection = true;
            }
            else
            {
                Task.Run(async () =>
                {
                    await Task.Delay(5000);
                    DateTime startTime = DateTime.Now;
                    TimeSpan timeout = TimeSpan.FromMinutes(1);
                    while (DateTime.Now - startTime < timeout)
                    {
                        _virtualState = _deviceService.VerifyVirtualSoundCard();
                        if (_virtualState)
                        {
                            await Task.Run(() => LoadDevices(true));
                            DeviceSettings.DeviceDetection = true;
                            break;
                        }
                        await Task.Delay(500);
                    }
                });
            }
        }

        [ObservableProperty]
        private bool _soundEffectPlaying;

        [ObservableProperty]
        private bool _voiceLoading;

        [ObservableProperty]
        private bool _earReturnLoading;

        [ObservableProperty]
        private bool _toggleDisabled;

        /// <summary>
        /// Command entry point. Passing true lets the score prompt appear after stopping and skips
        /// showing the home view when devices are missing.
        /// </summary>
        [RelayCommand]
        private async Task ToggleVoiceInput()
        {
            await ToggleVoiceInputExtentAction(true);
        }

        /// <summary>
        /// Toggles voice changing based on the stored VoiceInput flag. The loading and disabled
        /// flags are set first and cleared in finally, even on the early return for missing
        /// devices. VoiceInput changes only after StopAsync or StartAsync returns, so a failed
        /// start leaves it false. Only KnowException is caught here; it is reported as an error
        /// event and shown to the user.
        /// </summary>
        public async Task ToggleVoiceInputExtentAction(bool isShowScore = true)
        {
            try
            {
                VoiceLoading = true;
                ToggleDisabled = true;
                if (AppSettings.Instance.VoiceSettings.VoiceInput)
                {
                    // The meters fade to zero in the background while the voice changer stops.
                    // ClearVolume only starts its two loops and does not wait for them.
                    Task.Run(() => ClearVolume());
                    await _voiceChanger.StopAsync();
                    AppSettings.Instance.VoiceSettings.VoiceInput = false;
                    // The score prompt is skipped for the Original_00 voice and when the caller
                    // passes false.
                    if (!AppSettings.Instance.VoiceSettings.VoiceItem.Id.Equals("Original_00") & isShowScore)
                    {
                        UserAccountHelper.IsShowScoreView();
                    }
                    if (!string.IsNullOrEmpty(UserAccountHelper.FeedBackMusicPath(ControlMusicType.VoiceCloseType)))
                    {
                        _audioService.PlayFeedbackEffect(UserAccountHelper.FeedBackMusicPath(ControlMusicType.VoiceCloseType));
                    }
                }
                else
                {
                    // Starting needs both an input and an output device id. Without them the
                    // device tips dialog is shown, and a caller passing false first brings up the
                    // home view.
                    if (DeviceSettings.InputDevice?.MMDeviceID == null || DeviceSettings.OutputDevice?.MMDeviceID == null)
                    {
                        if (!isShowScore)
                        {
                            if (Application.Current is App app)
                            {
                                app.ShowHomeView();
                            }
                        }
                        _dialogService.ShowDialog("DeviceSettingTipsView", DeviceSettingTipsCallback);
                        return;
                    }
                    // The start event is sent before StartAsync, so it is recorded even when
                    // starting then fails.
                    var customEventData = new Torlavex.Analysis.Models.CustomEventParams
                    {
                        ["state"] = "start",
                        ["type"] = AppSettings.Instance.VoiceSettings.VoiceItem.VoiceType,
                        ["item_id"] = AppSettings.Instance.VoiceSettings.VoiceItem.Id,
                        ["virtual_state"] = _virtualState,
                        ["input_device"] = AppSettings.Instance.DeviceSettings.InputDevice.Name,
                        ["output_device"] = AppSettings.Instance.DeviceSettings.OutputDevice.Name
                    };
                    AnalysisReport.AnalysisReportHelper.SendCustomDic("voice_changer", customEventData);
                    await _voiceChanger.StartAsync();
                    AppSettings.Instance.VoiceSettings.VoiceInput = true;
                    if (!string.IsNullOrEmpty(UserAccountHelper.FeedBackMusicPath(ControlMusicType.VoiceOpenType)))
                    {
                        _audioService.PlayFeedbackEffect(UserAccountHelper.FeedBackMusicPath(ControlMusicType.VoiceOpenType));
                    }
                }
            }
            catch (KnowException ex)
            {
                var customEventData = new Torlavex.Analysis.Models.CustomEventParams
                {
                    ["state"] = "error",
                    ["type"] = AppSettings.Instance.VoiceSettings.VoiceItem.VoiceType,
                    ["item_id"] = AppSettings.Instance.VoiceSettings.VoiceItem.Id,
                    ["virtual_state"] = _virtualState,
                    ["input_device"] = AppSettings.Instance.DeviceSettings.InputDevice.Name,
                    ["output_device"] = AppSettings.Instance.DeviceSettings.OutputDevice.Name,
                    ["info"] = ex.Message
                };
                AnalysisReport.AnalysisReportHelper.SendCustomDic("voice_changer", customEventData);
                MsgHelper.ShowError(ex.Message, false);
                AppSettings.Instance.VoiceSettings.VoiceInput = false;
            }
            finally
            {
                VoiceLoading = false;
                ToggleDisabled = false;
            }
        }

        /// <summary>
        /// When the user accepts the tips dialog, the device preset dialog opens, and the device
        /// lists are rebuilt after that modal dialog closes.
        /// </summary>
        private void DeviceSettingTipsCallback(IDialogResult result)
        {
            if (result.Result == ButtonResult.OK)
            {
                _dialogService.ShowDialog("DevicePresetView");
                LoadDevices(true);
            }
        }

        [RelayCommand]
        private async Task ToggleEarReturn()
        {
            try
            {
                EarReturnLoading = true;
                ToggleDisabled = true;
                // The setting is flipped before SwitchEarReturn runs, and the open or close
                // feedback sound for the new state plays. On a failure the setting is flipped
                // back, voice input follows what the voice changer is doing, and the user is told.
                VoiceSettings.EarReturn = !VoiceSettings.EarReturn;
                if (VoiceSettings.EarReturn)
                {
                    if (!string.IsNullOrEmpty(UserAccountHelper.FeedBackMusicPath(ControlMusicType.InEarOpenType)))
                    {
                        _audioService.PlayFeedbackEffect(UserAccountHelper.FeedBackMusicPath(ControlMusicType.InEarOpenType));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(UserAccountHelper.FeedBackMusicPath(ControlMusicType.InEarCloseType)))
                    {
                        _audioService.PlayFeedbackEffect(UserAccountHelper.FeedBackMusicPath(ControlMusicType.InEarCloseType));
                    }
                }
                await _voiceChanger.SwitchEarReturn();
            }
            catch (Exception ex)
            {
                VoiceSettings.EarReturn = !VoiceSettings.EarReturn;
                VoiceSettings.VoiceInput = _voiceChanger.IsRunning;
                MsgHelper.ShowError(ex.Message, false);
            }
            finally
            {
                EarReturnLoading = false;
                ToggleDisabled = false;
            }
        }

        /// <summary>
        /// Switches the voice, then copies the item's preset pitch into the settings; a missing
        /// AiInferSettings yields pitch 0. Success or failure is announced through the aggregator,
        /// and a failure also marks voice input off. ToggleDisabled stays set for the whole switch.
        /// </summary>
        private async Task SetVoiceItemAsync(VoiceChanger.Core.Models.VoiceItem item)
        {
            try
            {
                ToggleDisabled = true;
                await _voiceChanger.SwitchTo(item);
                int presetPitch = Convert.ToInt32(item.AiInferSettings?.SoundTouch_PitchSemiTones);
                AppSettings.Instance.VoiceSettings.Pitch = presetPitch;
                _eventAggregator.UpdateToggleCompleted(new ToggleVoiceArgs { Item = item, Success = true });
            }
            catch (Exception)
            {
                AppSettings.Instance.VoiceSettings.VoiceInput = false;
                _eventAggregator.UpdateToggleCompleted(new ToggleVoiceArgs { Item = item, Success = false });
            }
            finally
            {
                ToggleDisabled = false;
            }
        }

        /// <summary>
        /// The selection is stored even when its file is missing. A tracked effect is reported as
        /// finished. If audio is playing, it is stopped and given 100 ms before a new file starts.
        /// Without PlayNow, the method only records the selection and ends the previous effect.
        /// </summary>
        private async Task SetSoundEffect(SoundEffectChangeArgs args)
        {
            AppSettings.Instance.VoiceSettings.SoundEffect = args.Item;
            string videoPath = args.Item.VideoPath;
            if (!File.Exists(videoPath)) return;
            try
            {
                if (_soundPlayItem != null)
                {
                    _soundPlayItem.Progress = 100;
                    _eventAggregator.UpdateSoundPlayProgress(_soundPlayItem);
                    if (_audioService.IsPlaying)
                    {
                        _audioService.Stop();
                        await Task.Delay(100);
                    }
                }
                if (args.PlayNow)
                {
                    // A fresh tracking item starts progress at 0, so the rendering hook reports
                    // the new clip from the beginning.
                    _soundPlayItem = new SoundEffectPlayItem { Item = args.Item, Progress = 0 };
                    _audioService.Play(videoPath, _deviceService.GetOutputDevice(false, AppSettings.Instance.VoiceSettings.EarReturn));
                    SoundEffectPlaying = true;
                }
            }
            catch
            {
                _soundPlayItem = null;
            }
        }

        /// <summary>
        /// Acts as a play/pause toggle for the selected effect, based on SoundEffectPlaying. Each
        /// call replaces the tracking item, so progress reporting restarts at 0. It needs the
        /// effect file and an output device id; otherwise it returns or shows the device tips
        /// dialog. Failures drop tracking and send an error event.
        /// </summary>
        [RelayCommand]
        private void PlaySoundEffect()
        {
            if (AppSettings.Instance.VoiceSettings.SoundEffect == null) return;
            string videoPath = AppSettings.Instance.VoiceSettings.SoundEffect.VideoPath;
            if (!File.Exists(videoPath)) return;
            if (DeviceSettings.OutputDevice?.MMDeviceID == null)
            {
                _dialogService.ShowDialog("DeviceSettingTipsView", DeviceSettingTipsCallback);
                return;
            }
            try
            {
                _soundPlayItem = new SoundEffectPlayItem { Item = AppSettings.Instance.VoiceSettings.SoundEffect, Progress = 0 };
                if (SoundEffectPlaying)
                {
                    _audioService.Pause();
                    SoundEffectPlaying = false;
                }
                else
                {
                    var customEventData = new Torlavex.Analysis.Models.CustomEventParams
                    {
                        ["state"] = "play",
                        ["item_id"] = AppSettings.Instance.VoiceSettings.SoundEffect.Id
                    };
                    AnalysisReport.AnalysisReportHelper.SendCustomDic("sound_effect", customEventData);
                    _audioService.Play(videoPath, _deviceService.GetOutputDevice(false, AppSettings.Instance.VoiceSettings.EarReturn));
                    SoundEffectPlaying = true;
                }
            }
            catch (Exception ex)
            {
                _soundPlayItem = null;
                var customEventData = new Torlavex.Analysis.Models.CustomEventParams
                {
                    ["state"] = "error",
                    ["item_id"] = AppSettings.Instance.VoiceSettings.SoundEffect.Id,
                    ["info"] = ex.Message
                };
                AnalysisReport.AnalysisReportHelper.SendCustomDic("sound_effect", customEventData);
            }
        }

        /// <summary>
        /// Background priority defers opening the popup until the dispatcher has finished
        /// higher-priority work already queued, such as the current input and layout.
        /// </summary>
        [RelayCommand]
        private void OpenSettings()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                IsPopupOpen = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Enumerates devices on the calling thread, then rebuilds both collections inside a
        /// synchronous dispatcher call. The chosen ids are read before clearing and used to
        /// reselect the same devices; otherwise the first entry is chosen. An empty list makes the
        /// index throw, and the catch absorbs it, so the remaining assignments are not made.
        /// </summary>
        private void LoadDevices(bool refresh = false)
        {
            // Hidden devices are filtered out. Where is deferred, so the filter runs when the
            // items are added on the UI thread.
            var inputDevices = _deviceService.InputDevices(refresh).Where(x => !x.Hidden);
            var outputDevices = _deviceService.OutputDevices(refresh).Where(x => !x.Hidden);

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    _selectedInputId = DeviceSettings.InputDevice?.MMDeviceID;
                    _selectedOutputId = DeviceSettings.OutputDevice?.MMDeviceID;
                    InputDevices.Clear();
                    OutputDevices.Clear();
                    RealsTimesHelp.AddRange(InputDevices, inputDevices);
                    RealsTimesHelp.AddRange(OutputDevices, outputDevices);
                    DeviceSettings.InputDevice = InputDevices.FirstOrDefault(x => x.MMDeviceID == _selectedInputId) ?? InputDevices[0];
                    DeviceSettings.OutputDevice = OutputDevices.FirstOrDefault(x => x.MMDeviceID == _selectedOutputId) ?? OutputDevices[0];
                }
                catch (Exception) { }
            });
        }

        private string _selectedInputId;
        private string _selectedOutputId;

        /// <summary>
        /// Starts both clear loops without awaiting them. The input loop also zeroes the floating
        /// level display on every step.
        /// </summary>
        private void ClearVolume()
        {
            _ = ClearBarValuesAsync(InputBarValues, () => VoiceChanger.Shell.Help.FloatVoiceHelp.Current.VoiceVolumeInput = 0);
            _ = ClearBarValuesAsync(OutputBarValues);
        }

        /// <summary>
        /// Pushes one zero per step, 40 steps 50 ms apart, so after about 2 s every bar is zero.
        /// Awaiting each dispatcher operation keeps the steps in order.
        /// </summary>
        private async Task ClearBarValuesAsync(
            ObservableCollection<double> values,
            Action extraAction = null)
        {
            for (int i = 0; i < MaxQueueLength; i++)
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (values.Count >= MaxQueueLength)
                        values.RemoveAt(values.Count - 1);
                    values.Insert(0, 0);
                    extraAction?.Invoke();
                }), System.Windows.Threading.DispatcherPriority.Background);

                await Task.Delay(50);
            }
        }

        public void GetBGMusicData() { }

        /// <summary>
        /// The choice is saved before playback. The id scene_00 stops the audio service instead of
        /// playing anything. Any failure is swallowed.
        /// </summary>
        [RelayCommand]
        private void BgSoundSelected(AmbientSound ambientSound)
        {
            try
            {
                SeleBGMusicModel = ambientSound;
                AppSettings.Instance.AmbientSound = ambientSound;
                AppSettings.Instance.Save();
                if (ambientSound.Id.Equals("scene_00"))
                {
                    _audioService.Stop();
                }
                else
                {
                    PlayBgMusic();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops whatever the audio service is playing before starting the background file. It
        /// needs both the file and an output device id; without a device id the tips dialog is
        /// shown instead.
        /// </summary>
        private void PlayBgMusic()
        {
            try
            {
                if (AppSettings.Instance.AmbientSound == null) return;
                _audioService.Stop();
                string videoPath = Path.Combine(_folderService.GetSoundEffectFolder(AppSettings.Instance.AmbientSound.VoiceType), AppSettings.Instance.AmbientSound.FileName);
                if (!File.Exists(videoPath)) return;
                if (DeviceSettings.OutputDevice?.MMDeviceID == null)
                {
                    _dialogService.ShowDialog("DeviceSettingTipsView", DeviceSettingTipsCallback);
                    return;
                }
                _audioService.PlayBgEffect(videoPath);
            }
            catch (Exception) { }
        }
    }
}
