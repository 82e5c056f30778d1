/*
 * Drives a record-then-transform screen: a toggle command starts the record service writing a
 * time-stamped file into the system temp folder and later stops it. The service's completion event
 * then loads that file into the audio service to fill in the duration and time labels. Volume
 * events from the recorder shift a fixed 100-slot meter collection on the UI thread, while a
 * per-frame rendering handler polls the audio service for playback time and progress. The
 * voice-change command runs the conversion off the UI thread and points CurrentFile at its output,
 * so playback and saving then act on the converted file. Item selection and download completion
 * cooperate through IsCanHandle and the shared HandelVoiceItem.
 */
namespace VoiceChanger.Shell.ViewModels
{
    using Torlavex.Analysis.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using AnalysisReport;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using Prism.Events;
    using VoiceChanger.Common.Help;
    using VoiceChanger.Core.Abstractions;
    using VoiceChanger.Core.Configurations;
    using VoiceChanger.Core.Events;
    using VoiceChanger.Core.Exceptions;
    using VoiceChanger.Core.Models;
    using VoiceChanger.Core.Shortcut;
    using VoiceChanger.Infrastructure.Utils;
    using VoiceChanger.Shell.Help;
    using VoiceChanger.Shell.Tools;

    /// <summary>
    /// 录音
    /// </summary>
    public partial class RecordingVoiceChangeViewModel : VoiceBaseViewModel
    {
        private readonly IRecordService _recordService;
        private readonly IAudioService _audioService;
        private readonly IFolderService _folderService;
        private readonly IDeviceService _deviceService;

        /// <summary>
        /// device setting model
        /// </summary>
        public DeviceSettings DeviceSettings { get; } = AppSettings.Instance.DeviceSettings;

        /// <summary>
        /// file setting model
        /// </summary>
        public FileSettings FileSettings { get; } = AppSettings.Instance.FileSettings;

        /// <summary>
        /// input bar values
        /// </summary>
        public ObservableCollection<double> InputBarValues { get; } = [];

        /// <summary>
        /// 变音选项列表
        /// </summary>
        public ObservableCollection<VoiceItem> VoiceItems { get; } = [];

        /// <summary>
        /// 文件格式
        /// </summary>
        public ObservableCollection<FileFormat> FileFormats { get; } = [];


        /// <summary>
        /// is recording
        /// </summary>
        [ObservableProperty]
        private bool _isRecording;

        /// <summary>
        /// current file
        /// </summary>
        [ObservableProperty]
        private string _currentFile;

        /// <summary>
        /// show file region
        /// </summary>
        [ObservableProperty]
        private bool _showFileRegion;

        /// <summary>
        /// audio playing
        /// </summary>
        [ObservableProperty]
        private bool _audioPlaying;

        /// <summary>
        /// duration
        /// </summary>
        [ObservableProperty]
        private string _duration;

        /// <summary>
        /// current time
        /// </summary>
        [ObservableProperty]
        private string _currentTime;

        /// <summary>
        /// audio progress
        /// </summary>
        [ObservableProperty]
        private double _audioProgress;

        /// <summary>
        /// pitch
        /// </summary>
        [ObservableProperty]
        private int _pitch;

        /// <summary>
        /// processing
        /// </summary>
        [ObservableProperty]
        private bool _processing;

        /// <summary>
        /// Recordings are always written here, not to FileSettings.FileSavePath; a file only
        /// reaches the save folder when SaveFile moves it there.
        /// </summary>
        private string _tempFolder = Path.GetTempPath();

        /// <summary>
        /// RecordingVoiceChangeViewModel
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="hookService"></param>
        /// <param name="recordService"></param>
        /// <param name="audioService"></param>
        /// <param name="folderService"></param>
        /// <param name="deviceService"></param>
        /// <param name="appConfigProvider"></param>
        public RecordingVoiceChangeViewModel(IEventAggregator eventAggregator, GlobalKeyboardHookService hookService, IRecordService recordService, IAudioService audioService, IFolderService folderService, IDeviceService deviceService, IAppConfigProvider appConfigProvider)
            : base(eventAggregator, hookService, appConfigProvider)
        {
            _recordService = recordService;
            _audioService = audioService;
            _folderService = folderService;
            _deviceService = deviceService;

            // WPF raises this event once per rendered frame, so the progress handler runs on every
            // frame, not only while audio is playing.
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            // Volume events feed the meter and the completion event loads the finished file;
            // together they carry the recorder's results into this view model.
            _recordService.VolumeChanged += RecordingService_VolumeChanged;
            _recordService.RecordComplated += RecordService_RecordComplated;

            _audioService.PlaybackStopped += AudioService_PlaybackStopped;

            #region 初始化额外数据
            //录音声波图
            for (var i = 0; i < 100; i++)
                InputBarValues.Add(1);
            #endregion
        }

        /// <summary>
        /// 音频数据变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordingService_VolumeChanged(object sender, VolumeChangedEventArgs e)
        {
            // Invoke runs the update synchronously on the UI dispatcher, because WPF only lets a
            // bound ObservableCollection be changed from the thread that owns it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The newest level goes in at index 0 and the oldest drops off the end, so the
                // count stays at the 100 values seeded in the constructor; with [a, b, …, z] a new
                // v gives [v, a, b, …] without z.
                InputBarValues.Insert(0, e.Value);
                InputBarValues.RemoveAt(InputBarValues.Count - 1);
            });
        }

        /// <summary>
        /// 录制完毕
        /// </summary>
        private void RecordService_RecordComplated()
        {
            // The recorder has finished writing CurrentFile, so it can be loaded now; loading is
            // what gives Duration a real value for the label and for the per-frame progress ratio.
            _audioService.LoadAudio(CurrentFile);
            // The colons are escaped because custom TimeSpan formats need literal separators
            // escaped; a 75-second recording shows 00:01:15.
            Duration = _audioService.Duration.ToString(@"hh\:mm\:ss");
            CurrentTime = _audioService.CurrentTime.ToString(@"hh\:mm\:ss");

            AnalysisReportHelper.SendCustomDic("recording", new CustomEventParams
            {
                { "state", "end" },
                { "duration", Duration },
                { "input_device", AppSettings.Instance.DeviceSettings.InputDevice.Name },
            });
        }

        /// <summary>
        /// 刷新播放进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Polled each frame rather than pushed by the audio service, so the label and the
            // slider follow playback and seeks without any extra event.
            CurrentTime = _audioService.CurrentTime.ToString(@"hh\:mm\:ss");
            // Progress is a fraction of the whole file: 15 s into a 60 s file gives 0.25. With no
            // file loaded the duration is zero and the progress is 0.
            AudioProgress = _audioService.Duration.TotalSeconds > 0 ? _audioService.CurrentTime.TotalSeconds / _audioService.Duration.TotalSeconds : 0;
        }

        /// <summary>
        /// 播放完毕
        /// </summary>
        private void AudioService_PlaybackStopped()
        {
            // Stopping on natural end resets the player, and clearing AudioPlaying makes the next
            // PlayAudio take its play branch instead of pausing.
            _audioService?.Stop();
            AudioPlaying = false;
        }



        #region 重写的方法
        /// <summary>
        /// loaded
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        private async Task Loaded()
        {
            // The voice list is fetched only on the first load; a null result counts as an empty
            // list, and only AI-model items are kept.
            if (VoiceItems.Count == 0)
            {
                var aiVoiceItems = await RealsTimesHelp.GetRealTimeDataAsync() ?? new List<VoiceItem>();
                VoiceItems.AddRange(aiVoiceItems.Where(x => x.VoiceType == Core.Enums.VoiceType.AIModel));
            }
            if (TotalContentList.Count == 0)
            {
                // TotalContentList is filled from the same AI items only when it is still empty.
                TotalContentList = VoiceItems.ToList();
            }

            // Takes the first item flagged IsSelected, or null when none is, which FileVoiceChange
            // then reports to the user instead of converting.
            FileSettings.FileVoiceItem = VoiceItems.FirstOrDefault(x => x.IsSelected);

            #region 文件格式
            // The format list is rebuilt on every load, so clearing it first keeps repeated loads
            // from adding duplicate entries.
            FileFormats.Clear();
            List<FileFormat> fileFormats = new List<FileFormat>
            {
                new() { Value = 0, Display = "mp3" },
                new() { Value = 1, Display = "wav" },
                new() { Value = 2, Display = "aac" }
            };
            FileFormats.AddRange(fileFormats);

            // Re-points the stored format to the new instance with the same Value, so the bound
            // selection is an item actually in FileFormats; a stored Value of 1 maps to the new
            // wav entry, and a null or unknown value falls back to mp3.
            FileSettings.FileFormat = FileFormats.FirstOrDefault(x => x.Value == FileSettings.FileFormat?.Value) ?? FileFormats[0];
            #endregion
        }


        /// <summary>
        /// toggle recording
        /// </summary>
        [RelayCommand]
        private void ToggleRecording()
        {
            try
            {
                if (IsRecording)
                {
                    // On stop the file panel is shown; loading the recording is left to the
                    // RecordComplated handler.
                    _recordService.Stop();
                    IsRecording = false;
                    ShowFileRegion = true;
                }
                else
                {
                    // Sent before the recorder starts, so a start is reported even when Start
                    // throws and the error event follows.
                    AnalysisReportHelper.SendCustomDic("recording", new CustomEventParams
                    {
                        { "type", "record" },
                        { "state", "start" },
                        { "input_device", AppSettings.Instance.DeviceSettings.InputDevice.Name },
                    });

                    // The name carries the time to the second and the chosen format as its
                    // extension, so with wav selected it reads recorded_<yyyyMMdd_HHmmss>.wav.
                    var fileName = $"recorded_{DateTime.Now:yyyyMMdd_HHmmss}.{FileSettings.FileFormat.Display}";
                    var fullPath = Path.Combine(_tempFolder, fileName);
                    // CurrentFile is set before Start so that the completion handler loads this
                    // same path.
                    CurrentFile = fullPath;

                    _recordService.Start(CurrentFile, _deviceService.GetInputDevice(false));

                    // The flags change only after Start returns; if it throws, the catch leaves
                    // IsRecording false and the file panel as it was.
                    IsRecording = true;
                    ShowFileRegion = false;
                }
            }
            catch (Exception e)
            {
                // A failure while starting or stopping is only reported to analytics; the user
                // sees no message and the flags keep their previous values.
                AnalysisReportHelper.SendCustomDic("recording", new CustomEventParams
                    {
                        { "type", "record" },
                        { "state", "error" },
                        { "input_device", AppSettings.Instance.DeviceSettings.InputDevice.Name },
                        { "info", e.Message },
                    });
            }
        }


        /// <summary>
        /// return record
        /// </summary>
        [RelayCommand]
        private void ReturnRecord()
        {
            // Only hides the file panel; CurrentFile and the loaded audio are kept.
            ShowFileRegion = false;
        }

        /// <summary>
        /// play audio
        /// </summary>
        /// <returns>Task</returns>
        [RelayCommand]
        private Task PlayAudio()
        {
            // Toggles: a playing file is paused, otherwise playback starts or resumes and
            // AudioPlaying is set.
            if (AudioPlaying)
            {
                _audioService.Pause();
                AudioPlaying = false;
            }
            else
            {
                // The file and output device are passed on every play, with loopback devices
                // excluded from the output choice.
                _audioService.Play(CurrentFile, _deviceService.GetOutputDevice(false, isEarReturn: true));
                AudioPlaying = true;
            }
            // All work here is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// seek
        /// </summary>
        /// <param name="progress"></param>
        [RelayCommand]
        private void Seek(double progress)
        {
            // The slider value is passed to the audio service unchanged; the frame handler then
            // reflects the new position.
            _audioService.Seek(progress);
        }

        /// <summary>
        /// file voice change
        /// </summary>
        [RelayCommand]
        private async Task FileVoiceChange()
        {
            try
            {
                // Without a chosen voice there is nothing to convert, so the user gets a tip and
                // the command ends.
                if (FileSettings.FileVoiceItem == null)
                {
                    MsgHelper.ShowInfo(LanguageHelper.GetValue("Tips_VoiceItemNull"));
                    return;
                }

                // Non-VIP users are sent to the VIP view with the item id; this returns before
                // Processing is set, so no busy state is shown.
                if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
                {
                    UserAccountHelper.ShowVipView("vip_page", "click", "RecordPage", FileSettings.FileVoiceItem.Id);
                    return;
                }

                // Processing is set before the slow work and cleared in finally on every path from
                // here, including failures.
                Processing = true;
                var customEventData = new CustomEventParams
                {
                    { "type", "voiceChange" },
                    { "state", "start" },
                    { "item_id", FileSettings.FileVoiceItem.Id },
                    { "input_device", AppSettings.Instance.DeviceSettings.InputDevice.Name },
                };
                AnalysisReportHelper.SendCustomDic("recording", customEventData);
                string tempFile = "";
                // The conversion runs on the thread pool so the UI stays responsive; tempFile is
                // filled inside the lambda and read only after the await.
                await Task.Run(() =>
                {
                    tempFile = _audioService.ChangeFileVoice(CurrentFile, FileSettings.FileVoiceItem, Pitch, FileSettings.FileFormat.Display);
                });
                // From here on the converted file is current, so a second voice change takes the
                // already converted audio as its input.
                CurrentFile = tempFile;
                // Reloading makes playback and the progress ratio use the converted file.
                _audioService.LoadAudio(tempFile);

                MsgHelper.ShowInfo(LanguageHelper.GetValue("Tips_VoiceChangeOver"));

            }
            catch (Exception ex)
            {
                // Every failure is both reported and shown to the user.
                var customEventData = new CustomEventParams
                {
                    { "type", "voiceChange" },
                    { "state", "error" },
                    { "item_id", FileSettings.FileVoiceItem.Id },
                    { "input_device", AppSettings.Instance.DeviceSettings.InputDevice.Name },
                    { "info", ex.Message },
                };
                AnalysisReportHelper.SendCustomDic("recording", customEventData);
                MsgHelper.ShowInfo(ex.Message, false);
            }
            finally
            {
                Processing = false;
            }

        }

        /// <summary>
        /// select item async
        /// </summary>
        /// <param name="selectedItem"></param>
        [RelayCommand]
        private async Task SelectItemAsync(VoiceItem selectedItem)
        {
            try
            {

                // A null argument ends the command before any check.
                if (selectedItem == null)
                {
                    return;
                }

                // The item with Id Original_00 may be chosen by anyone; every other item needs a
                // VIP account or device.
                if (selectedItem != null && !selectedItem.Id.Equals("Original_00") && !AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
                {
                    UserAccountHelper.ShowVipView("vip_page", "select_item", "RecordPage", selectedItem.Id);
                    return;
                }

                // When a download click has just cleared IsCanHandle, this call only re-arms the
                // flag and selects nothing, so selection is left to DownLoadOverToSelectItem once
                // the download finishes.
                if (!IsCanHandle)
                {
                    IsCanHandle = true;
                    return;
                }
                // Records the last item the user acted on; DownLoadOverToSelectItem compares
                // finished downloads against it.
                UserAccountHelper.HandelVoiceItem = selectedItem;

                // IsCanSele decides whether the item is ready to use; if not, the selection is
                // left unchanged.
                if (!IsCanSele(selectedItem))
                {
                    return;
                }
                // Marks the item selected in the list and makes it the voice that FileVoiceChange
                // will use.
                ChanageSeleItem(VoiceItems, selectedItem);
                FileSettings.FileVoiceItem = selectedItem;
                await Task.CompletedTask;
            }

            catch (Exception)
            {
            }

        }

        /// <summary>
        /// sound down item async
        /// </summary>
        [RelayCommand]
        private async void SoundDownItemAsync(VoiceItem selectedItem)
        {
            // Clearing IsCanHandle makes the SelectItemAsync call that arrives with the download
            // click return without selecting.
            IsCanHandle = false;

            AnalysisReportHelper.ReportPageCustomEvent("RecordingVoiceChange", "downLoad", $"{selectedItem.Id}-{selectedItem.FileName}", "start");
            // The download runs on the thread pool and is not awaited; its end arrives through the
            // overrides below.
            _ = Task.Run(() =>
            {
                NewDownLoadResource(selectedItem, selectedItem.VoiceType);
            });
        }

        /// <summary>
        /// 下载结束
        /// </summary>
        /// <param name="voiceItem"></param>
        protected override void DownLoadOverToSelectItem(VoiceItem voiceItem)
        {
            // Only the item the user last acted on gets selected after its download, passing again
            // through the checks in SelectItemAsync; any other finished download is only unpacked.
            if (voiceItem.Id == UserAccountHelper.HandelVoiceItem.Id)
            {
                SelectItemAsync(voiceItem);
            }
            else
            {
                //解压文件
                UnCompassZipFile(voiceItem);
            }
        }

        /// <summary>
        /// 只下载模型结束
        /// </summary>
        /// <param name="voiceItem"></param>
        protected override void OnlyDownOnnx(VoiceItem voiceItem)
        {
            //解压文件
            UnCompassZipFile(voiceItem);
        }
        #endregion

        /// <summary>
        /// select folder
        /// </summary>
        [RelayCommand]
        private void SelectFolder()
        {
            // An empty or blank result, such as a cancelled pick, leaves the existing save path
            // unchanged.
            var path = _folderService.PickFolder();
            if (string.IsNullOrWhiteSpace(path)) return;
            FileSettings.FileSavePath = path;
        }

        /// <summary>
        /// save file
        /// </summary>
        [RelayCommand]
        private void SaveFile()
        {
            // Without a current file or an existing target folder the command returns silently,
            // with no message and no analytics.
            if (!File.Exists(CurrentFile)) return;
            if (!Directory.Exists(FileSettings.FileSavePath)) return;

            AnalysisReportHelper.SendCustomDic("recording", new CustomEventParams
                {
                    { "type", "save" },
                    { "item_id", FileSettings.FileVoiceItem?.Id },
                });

            // The save event is sent before this call, so a save is reported even if moving the
            // file then fails. The loaded file is released first: Windows will not move it open.
            // CurrentFile then follows the file to the folder, so later playback and saving find it.
            _audioService.Dispose();
            AudioHelper.Move(CurrentFile, FileSettings.FileSavePath);
            CurrentFile = Path.Combine(FileSettings.FileSavePath, Path.GetFileName(CurrentFile));
            MsgHelper.ShowInfo(LanguageHelper.GetValue("Tips_SaveSuccess"));
        }
    }
}
