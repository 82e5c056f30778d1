/*
 * Collects a new personal sound (title, cover image and audio file) into one VoiceItem, checks it
 * and saves it to the user's own library. The constructor resolves the item and gives it defaults.
 * The pick and clear commands fill or empty its Cover and FileName, and OnSearchTextChanged writes
 * its Title. UpMusic requires all three values, then assigns an Id, copies both files into the
 * local library folders, saves the item and hands it to OnWindowClosed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Prism.Ioc;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Shell.Tools;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class UpMusicViewModel : NavigationViewModel
    {
        /// <summary>
        /// The one item that every command edits; UpMusic turns it into the saved library entry.
        /// </summary>
        [ObservableProperty]
        private VoiceItem _addVoiceItem;
        /// <summary>
        /// Invoked by UpMusic only after a successful save, receiving the saved item.
        /// </summary>
        public Action<VoiceItem> OnWindowClosed { get; set; }
        public Window ThisWindow { get; set; }
        public bool IsSuccess { get; set; }

        public UpMusicViewModel()
        {
            AnalysisReport.AnalysisReportHelper.SendPageEvent("UpMusicPage", "visit", "", "");
            // The item comes from the container rather than being constructed here, then gets the
            // defaults for a self-made sound: the "other" group, free, MyDiy type and no cover.
            AddVoiceItem = ContainerLocator.Container.Resolve<VoiceItem>();
            AddVoiceItem.Grouptitle = LanguageHelper.GetValue("RealTime_other");
            AddVoiceItem.Grouptitleid = ConsTrans.OtherGroupId;
            AddVoiceItem.IsFree = true;
            AddVoiceItem.VoiceType = VoiceType.MyDiy;
            AddVoiceItem.Cover = null;
        }

        [RelayCommand]
        /// <summary>
        /// 添加封面
        /// </summary>
        private void AddIcon()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            // Builds a filter such as "All Files|*.png;*.jpg" by joining the supported extensions
            // with ";*" after a leading "*".
            openFileDialog.Filter = "All Files|*" + string.Join(";*", UntilHelp.SupportImageFormat);
            if (openFileDialog.ShowDialog() == true)
            {
                // Only the first selected path is kept, even though several can be picked.
                AddVoiceItem.Cover = openFileDialog.FileName;
            }
        }

        [RelayCommand]
        /// <summary>
        /// 添加音乐
        /// </summary>
        private void AddMusic()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "All Files|*" + string.Join(";*", UntilHelp.SupportVideoFormat);
            if (openFileDialog.ShowDialog() == true)
            {
                // A zero or negative duration leaves FileName unchanged and shows no message.
                double duration = AudioDurationCalculator.GetAudioDuration(openFileDialog.FileName);
                if (duration > 0)
                {
                    // Audio longer than 3600 seconds (one hour) is rejected, so 3600.5 s fails and
                    // exactly 3600 s passes.
                    if (TimeSpan.FromSeconds(duration).TotalSeconds > 3600)
                    {
                        MsgHelper.ShowError(LanguageHelper.GetValue("RealTime_music_up_error2"), true);
                        return;
                    }
                    AddVoiceItem.FileName = openFileDialog.FileName;
                }
            }
        }

        [RelayCommand]
        private void DeletMusic()
        {
            AddVoiceItem.Cover = null;
        }


        [RelayCommand]
        private void DeletVideo()
        {
            AddVoiceItem.FileName = null;
        }

        [RelayCommand]
        /// <summary>
        /// 上传
        /// </summary>
        private void UpMusic()
        {
            AnalysisReport.AnalysisReportHelper.ReportPageCustomEvent("UpMineSound", "upLoad", "", "");
            // Checks run in order (title, cover, file) and only the first missing value is
            // reported.
            if (string.IsNullOrEmpty(AddVoiceItem.Title))
            {
                MsgHelper.ShowError(LanguageHelper.GetValue("RealTime_music_up_error3"), true);
            }
            else if (string.IsNullOrEmpty(AddVoiceItem.Cover))
            {
                MsgHelper.ShowError(LanguageHelper.GetValue("RealTime_music_up_error4"), true);
            }
            else if (string.IsNullOrEmpty(AddVoiceItem.FileName))
            {
                MsgHelper.ShowError(LanguageHelper.GetValue("RealTime_music_up_error5"), true);
            }
            else
            {
                // An empty library starts at this fixed Id; otherwise the next Id is derived from
                // the existing entries.
                string id = "OtherGroupId01";
                var dataSource = FavourtyHelp.GetMineData(FavourtyHelp.SoundMineUsedPath);
                if (dataSource.Count > 0)
                {
                    id = VoiceItemHelper.GetNextVoiceItemId(dataSource);
                }
                AddVoiceItem.Id = id;
                string iconExtension = Path.GetExtension(AddVoiceItem.Cover);
                string destinationIconPath = Path.Combine(FavourtyHelp.LocalMineIconPath, AddVoiceItem.Id + iconExtension);
                // If the copy returns false, Cover keeps the original source path and saving still
                // continues.
                if (PathUtils.CopyImageToDirectory(AddVoiceItem.Cover, destinationIconPath, false))
                {
                    AddVoiceItem.Cover = destinationIconPath;
                }
                // The extension is lowercased, so "A.MP3" is stored as ".mp3".
                string extension = Path.GetExtension(AddVoiceItem.FileName.ToLower()); ;
                var realFileName = AlphaNumericObfuscator.Obfuscate(AddVoiceItem.Id.ToLower());
                string destinationVideoPath = Path.Combine(FavourtyHelp.LocalMineVideoPath, realFileName + extension);
                // The audio is stored as realFileName + extension, while FileName keeps the
                // readable Id + extension; both names and the switch to MyUse change only when the
                // copy succeeds.
                if (PathUtils.CopyImageToDirectory(AddVoiceItem.FileName, destinationVideoPath, false))
                {
                    AddVoiceItem.FileName = AddVoiceItem.Id + extension;
                    AddVoiceItem.RealFileName = realFileName;
                    AddVoiceItem.VoiceType = VoiceType.MyUse;
                }
                AnalysisReport.AnalysisReportHelper.SendPageEvent("UpMusicPage", "upLoad", "1", "");
                FavourtyHelp.SetSoundMineMusic(AddVoiceItem, FavourtyHelp.SoundMineUsedPath);
                // IsSuccess is set before the callback runs, so a handler that reads it sees true.
                IsSuccess = true;
                OnWindowClosed?.Invoke(AddVoiceItem);
            }
        }

        public void OnSearchTextChanged(string text)
        {
            AddVoiceItem.Title = text;
        }
    }
}
