/*
 * Drives the page that converts a chosen audio file with a voice effect. A file is picked and
 * loaded into the audio service, which then serves playback, seeking and the progress shown on
 * every rendered frame. Voice items come from the real-time data source on first load, and a
 * selection is stored in the shared FileSettings. Conversion runs on a worker thread and swaps
 * CurrentFile for its output, so later playback and saving act on the converted file. Membership
 * gates conversion and every voice item but Original_00, and each step is reported to analytics.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.CodeDom.Compiler;
using System;
using Torlavex.Analysis.Models;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Core.Shortcut;
using Prism.Events;
using System.Windows.Media;
using System.Linq;
using System.Timers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VoiceChanger.Core.Enums;
using AnalysisReport;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class FileVoiceChangeViewModel : VoiceBaseViewModel
    {
        private readonly IFolderService _folderService;
        private readonly IAudioService _audioService;
        private readonly IDeviceService _deviceService;

        public ObservableCollection<VoiceItem> VoiceItems { get; } = new ObservableCollection<VoiceItem>();
        public ObservableCollection<FileFormat> FileFormats { get; } = new ObservableCollection<FileFormat>();
        /// <summary>
        /// Shared with AppSettings, so the chosen voice, format and save folder are the same object
        /// other code reads.
        /// </summary>
        public FileSettings FileSettings { get; } = AppSettings.Instance.FileSettings;

        [ObservableProperty] private bool _showFileRegion;
        [ObservableProperty] private string _currentFile;
        [ObservableProperty] private string _duration;
        [ObservableProperty] private string _currentTime;
        [ObservableProperty] private bool _audioPlaying;
        [ObservableProperty] private double _audioProgress;
        /// <summary>
        /// Passed unchanged to ChangeFileVoice.
        /// </summary>
        [ObservableProperty] private int _pitch;
        [ObservableProperty] private bool _processing;

        public FileVoiceChangeViewModel(IEventAggregator eventAggregator, GlobalKeyboardHookService hookService, IRecordService recordService, IAudioService audioService, IFolderService folderService, IDeviceService deviceService, IAppConfigProvider appConfigProvider) : base(eventAggregator, hookService, appConfigProvider)
        {
            this._folderService = folderService;
            this._audioService = audioService;
            this._deviceService = deviceService;
            // Runs once per WPF frame for the life of the view model, keeping the time label and
            // progress bar current.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            this._audioService.PlaybackStopped += AudioService_PlaybackStopped;

            var items = RealsTimesHelp.GetClassicData();
            var list = new List<FileFormat>
            {
                new FileFormat(){ Value = 0 , Display = "mp3" },
                new FileFormat(){ Value = 1 , Display = "wav" },
                new FileFormat(){ Value = 2 , Display = "aac" },
            };
            // Formats map Value 0, 1 and 2 to mp3, wav and aac.
            RealsTimesHelp.AddRange(FileFormats, list);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            CurrentTime = _audioService.CurrentTime.ToString(@"hh\:mm\:ss");
            // Gives a fraction of the whole track: 30 s played of 120 s gives 0.25. With no file
            // loaded the duration is zero and the progress is 0.
            AudioProgress = _audioService.Duration.TotalSeconds > 0 ? (_audioService.CurrentTime.TotalSeconds / _audioService.Duration.TotalSeconds) : 0;
        }

        /// <summary>
        /// Stopping and clearing AudioPlaying means the next PlayAudio call starts playback again
        /// instead of pausing.
        /// </summary>
        private void AudioService_PlaybackStopped()
        {
            _audioService?.Stop();
            AudioPlaying = false;
        }

        [RelayCommand]
        private async Task Loaded()
        {
            // Voice items are fetched only on the first load; a null result becomes an empty list,
            // and only AIHelloWorld items are kept.
            if (VoiceItems.Count == 0)
            {
                var aiVoiceItems = await RealsTimesHelp.GetRealTimeDataAsync() ?? new List<VoiceItem>();
                RealsTimesHelp.AddRange(VoiceItems, new List<VoiceItem>(aiVoiceItems.Where(x => x.VoiceType == VoiceType.AIHelloWorld)));

            }
            FileSettings.FileVoiceItem = VoiceItems.FirstOrDefault(x => x.IsSelected);
            // Fills TotalContentList only once, from the filtered voice items.
            if (TotalContentList.Count == 0)
            {
                TotalContentList = VoiceItems.ToList();
            }


            // Formats are rebuilt on every load.
            FileFormats.Clear();
            var list = new List<FileFormat>
            {
                new FileFormat(){ Value = 0 , Display = "mp3" },
                new FileFormat(){ Value = 1 , Display = "wav" },
                new FileFormat(){ Value = 2 , Display = "aac" },
            };
            RealsTimesHelp.AddRange(FileFormats, list);
            // Matching by Value makes the stored format point at an item of the new collection;
            // with no stored format or no match it falls back to mp3.
            FileSettings.FileFormat = FileFormats.FirstOrDefault(x => x.Value == FileSettings.FileFormat?.Value) ?? FileFormats[0];

        }

        [RelayCommand]
        private void ChoiceAudioFile()
        {
            string filePath = _folderService.PickAudioFile();
            // An empty path means the picker was cancelled, so nothing changes.
            if (string.IsNullOrWhiteSpace(filePath)) return;
            try
            {
                CurrentFile = filePath;
                _audioService.LoadAudio(CurrentFile);
                Duration = _audioService.Duration.ToString(@"hh\:mm\:ss");
                CurrentTime = _audioService.CurrentTime.ToString(@"hh\:mm\:ss");
                ShowFileRegion = true;
            }
            catch (Exception ex)
            {
                MsgHelper.ShowError(ex.Message, false);
                CurrentFile = null;
                ShowFileRegion = false;
            }
        }

        [RelayCommand]
        private void ReturnRecord()
        {
            _audioService.Stop();
            ShowFileRegion = false;
        }

        [RelayCommand]
        private Task PlayAudio()
        {
            if (AudioPlaying)
            {
                _audioService.Pause();
                AudioPlaying = false;
            }
            else
            {
                // Plays CurrentFile, which after a conversion is the converted output.
                _audioService.Play(CurrentFile, _deviceService.GetOutputDevice(false, true));
                AudioPlaying = true;
            }
            return Task.CompletedTask;
        }

        [RelayCommand]
        private void Seek(double progress)
        {
            // Passes the slider value straight to the audio service.
            _audioService.Seek(progress);
        }

        [RelayCommand]
        private async void SoundDownItemAsync(VoiceItem selectedItem)
        {
            // Clearing IsCanHandle makes the next SelectItemAsync call only set it back and
            // return.
            IsCanHandle = false;
            AnalysisReportHelper.ReportPageCustomEvent("RecordingVoiceChange", "downLoad", selectedItem.Id + "-" + selectedItem.FileName, "start");
            var osskey = selectedItem.FileName;
            // The download runs off the UI thread; when it finishes, the base class calls
            // DownLoadOverToSelectItem or OnlyDownOnnx.
            Task.Run(() =>
            {
                NewDownLoadResource(selectedItem, selectedItem.VoiceType, true);
            });
        }

        [RelayCommand]
        private async Task SelectItemAsync(VoiceItem selectedItem)
        {
            try
            {
                if (selectedItem == null) return;
                // The membership check comes before the IsCanHandle check, so a blocked click
                // leaves that flag as it was.
                if (selectedItem != null && !selectedItem.Id.Equals("Original_00") && !AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
                {
                    UserAccountHelper.ShowVipView("vip_page", "select_item", "fileVoiceChange", selectedItem.Id, null);
                    return;
                }
                if (!IsCanHandle)
                {
                    IsCanHandle = true;
                    return;
                }
                // Recorded before the IsCanSele check, so DownLoadOverToSelectItem can recognise
                // the item when its download ends.
                UserAccountHelper.HandelVoiceItem = selectedItem;
                if (!IsCanSele(selectedItem))
                {
                    return;
                }
                // Updates the selection shown in VoiceItems and stores the item as the voice used
                // for conversion.
                ChanageSeleItem(VoiceItems, selectedItem);
                FileSettings.FileVoiceItem = selectedItem;
                await Task.CompletedTask;
            }
            catch (Exception)
            {
            }

        }

        [RelayCommand]
        private async Task FileVoiceChange()
        {
            try
            {
                // A voice item must be chosen before membership is checked.
                if (FileSettings.FileVoiceItem == null)
                {
                    MsgHelper.ShowInfo(LanguageHelper.GetValue("Tips_VoiceItemNull"), true);
                    return;
                }
                if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
                {
                    UserAccountHelper.ShowVipView("vip_page", "click", "fileVoiceChangePage", FileSettings.FileVoiceItem.Id, null);
                    return;
                }
                CustomEventParams customEventData = new CustomEventParams { { "operate", "voiceChange" }, { "state", "start" }, { "item_id", FileSettings.FileVoiceItem.Id } };
                AnalysisReportHelper.SendCustomDic("fileVoiceChange", customEventData);
                Processing = true;
                string tempFile = "";
                // Conversion runs on the thread pool so the UI stays responsive, with Processing
                // set for the whole time.
                await Task.Run(() =>
                {
                    tempFile = _audioService.ChangeFileVoice(CurrentFile, FileSettings.FileVoiceItem, Pitch, FileSettings.FileFormat.Display);
                });
                // Replaces the source with the output, so a second conversion applies the effect
                // on top of the first.
                CurrentFile = tempFile;
                _audioService.LoadAudio(tempFile);

                MsgHelper.ShowInfo(LanguageHelper.GetValue("Tips_VoiceChangeOver"), true);
            }
            catch (Exception ex)
            {
                CustomEventParams customEventData = new CustomEventParams { { "operate", "voiceChange" }, { "state", "error" }, { "item_id", FileSettings.FileVoiceItem.Id }, { "info", ex.Message } };
                AnalysisReportHelper.SendCustomDic("fileVoiceChange", customEventData);
                MsgHelper.ShowError(ex.Message, false);
            }
            finally
            {
                // Cleared in finally, so Processing is reset on both success and failure.
                Processing = false;
            }
        }


        protected override void DownLoadOverToSelectItem(VoiceItem voiceItem)
        {
            // Only the item the user last tried to select gets selected once downloaded; any other
            // finished download is just unpacked.
            if (voiceItem.Id == UserAccountHelper.HandelVoiceItem.Id)
            {
                SelectItemAsync(voiceItem);
            }
            else
            {
                UnCompassZipFile(voiceItem);
            }
        }

        protected override void OnlyDownOnnx(VoiceItem voiceItem)
        {
            UnCompassZipFile(voiceItem);
        }

        [RelayCommand]
        private void SelectFolder()
        {
            string filePath = _folderService.PickFolder();
            // A cancelled folder picker leaves the save path as it was.
            if (string.IsNullOrWhiteSpace(filePath)) return;
            FileSettings.FileSavePath = filePath;
        }

        [RelayCommand]
        private void SaveFile()
        {
            // Saving quietly does nothing while there is no loaded file or the save folder does
            // not exist.
            if (!System.IO.File.Exists(CurrentFile))
                return;
            if (!System.IO.Directory.Exists(FileSettings.FileSavePath))
                return;
            // The null check lets a save be reported when no voice item is selected.
            CustomEventParams customEventData = new CustomEventParams { { "operate", "save" }, { "item_id", FileSettings.FileVoiceItem?.Id } };
            AnalysisReportHelper.SendCustomDic("fileVoiceChange", customEventData);
            // Releases the loaded file, which Windows will not move while it is open, then hands
            // the current file and the chosen folder to AudioHelper.Move; CurrentFile then
            // follows the file to the folder, so later playback and saving find it.
            _audioService.Dispose();
            AudioHelper.Move(CurrentFile, FileSettings.FileSavePath);
            CurrentFile = System.IO.Path.Combine(FileSettings.FileSavePath, System.IO.Path.GetFileName(CurrentFile));
            MsgHelper.ShowInfo(LanguageHelper.GetValue("Tips_SaveSuccess"), true);
        }
    }
}
