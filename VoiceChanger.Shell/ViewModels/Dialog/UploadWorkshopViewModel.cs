/*
 * Collects a title, description, change log, checked tags, model file and preview image, stages
 * the model with a generated JSON config in a temporary folder, and publishes it through the
 * injected workshop service while showing progress. SubmitCommand is gated by CanSubmit, and
 * changes to the title, model path, preview path or IsUploading re-raise its CanExecute. While
 * SubmitAsync runs, IsUploading blocks both resubmitting and closing the dialog. The finally block
 * always clears that flag and deletes the staging folder. Success shows the new item id and closes
 * with OK; a zero id or an exception keeps the dialog open and sets ErrorMessage.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Services.Dialogs;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Models;
using System.IO;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class UploadWorkshopViewModel : ObservableObject, IDialogAware
    {
        private readonly ISteamWorkshopService _workshopService;
        /// <summary>
        /// Tags the user can pick from; only those with IsChecked set end up in the Tags array of
        /// voice_config.json.
        /// </summary>
        public List<Tag> Tags { get; set; } = new List<Tag>()
        {
            new Tag(){Title="男声"},
            new Tag(){Title="女声"},
            new Tag(){Title="卡通"},
            new Tag(){Title="搞怪"},
            new Tag(){Title="机器人"},
        };

        /// <summary>
        /// Each edit re-runs CanSubmit so the submit button follows the field; the description at
        /// 37 is optional and so has no such notification.
        /// </summary>
        [ObservableProperty,NotifyCanExecuteChangedFor("SubmitCommand")]
        private string _itemTitle;

        [ObservableProperty]
        private string _itemDescription;
       
        [ObservableProperty,NotifyCanExecuteChangedFor("SubmitCommand")]
        private string _modelPath;

        [ObservableProperty,NotifyCanExecuteChangedFor("SubmitCommand")]
        private string _previewImagePath;

        /// <summary>
        /// This is computed, so the generator does not know it depends on PreviewImagePath; the
        /// change hook below raises it by hand.
        /// </summary>
        public bool HasPreviewImage => !string.IsNullOrWhiteSpace(PreviewImagePath);

        partial void OnPreviewImagePathChanged(string value)
        {
            OnPropertyChanged(nameof(HasPreviewImage));
        }

        [ObservableProperty]
        private string _changeLog;

        // --- UI 状态属性 ---
        [ObservableProperty,NotifyCanExecuteChangedFor("SubmitCommand")]
        private bool _isUploading = false;

        /// <summary>
        /// Holds a percentage from 0 to 100, fed by the progress reporter in SubmitAsync.
        /// </summary>
        [ObservableProperty]
        private double _uploadProgress = 0;

        [ObservableProperty]
        private string _errorMessage;
        public UploadWorkshopViewModel(ISteamWorkshopService workshopService)
        {
            _workshopService = workshopService;
        }

        [RelayCommand]
        private void SelectModelFile()
        {
            // CheckFileExists limits the picker to existing files; if the user cancels, ModelPath
            // keeps its old value.
            var openFileDialog = new OpenFileDialog
            {
                Filter = "AI 模型文件 (*.onnx)|*.onnx|所有文件 (*.*)|*.*",
                Title = "请选择模型文件",
                CheckFileExists = true,
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() == true)
            {
                ModelPath = openFileDialog.FileName;
            }
        }

        [RelayCommand]
        private void SelectPreviewImage()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "图片文件 (*.png;*.jpg)|*.png;*.jpg|所有文件 (*.*)|*.*",
                Title = "请选择预览图 (推荐512x512)",
                CheckFileExists = true,
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() == true)
            {
                PreviewImagePath = openFileDialog.FileName;
            }
        }

        [RelayCommand(CanExecute = nameof(CanSubmit))]
        private async Task SubmitAsync()
        {
            // Setting IsUploading first disables the command and makes CanCloseDialog refuse, for
            // the whole time the await below is pending.
            IsUploading = true;
            ErrorMessage = string.Empty;
            UploadProgress = 0;

            // A random name gives each attempt its own folder under the temp path, so leftover
            // folders from earlier runs cannot collide with it.
            string stagingPath = Path.Combine(Path.GetTempPath(), "VoiceChanger_Upload_" + Path.GetRandomFileName());
            Directory.CreateDirectory(stagingPath);

            try
            {
                // The model is copied under the fixed name model.onnx, which the config's
                // AiInferSettings.ModelPath refers to relatively; a missing source throws and
                // lands in the catch.
                File.Copy(ModelPath, Path.Combine(stagingPath, "model.onnx"));
                var voiceConfig = new
                {
                    Title = ItemTitle,
                    Author = SteamClient.IsValid? SteamClient.Name :"Unknown",
                    Description = ItemDescription,
                    VoiceType = "AiModel",
                    AiInferSettings = new { ModelPath = "model.onnx" },
                    Tags = Tags.Where(t => t.IsChecked).Select(t => t.Title).ToArray()
                };
                string configJson = JsonConvert.SerializeObject(voiceConfig, Formatting.Indented);
                string configFilePath = Path.Combine(stagingPath, "voice_config.json");
                File.WriteAllText(configFilePath, configJson);
                // ContentFolderPath points at the staging folder, so the model copy and the config
                // written above are the content handed to the service.
                var submission = new VoicePackSubmission
                {
                    Title = ItemTitle,
                    Description = ItemDescription,
                    ContentFolderPath = stagingPath,
                    PreviewImagePath = PreviewImagePath,
                    ChangeLog = ChangeLog,
                    Tags = Tags.Where(t => t.IsChecked).Select(t => t.Title).ToList()
                };
                // Progress<T> posts callbacks to the context captured here, which is the UI
                // thread. The value only rises: after 0.42 sets 42, a later 0.40 report leaves 42,
                // so the bar never moves back.
                var progressReporter = new Progress<float>(progress =>
                {
                    UploadProgress = (progress * 100) > UploadProgress ? (progress * 100) : UploadProgress;
                });
                var publishedFileId = await _workshopService.PublishItemAsync(submission, 0, progressReporter);
                // A published id of 0 is treated as failure, with no exception thrown.
                if (publishedFileId != 0)
                {
                    MessageBox.Show($"上传成功！您的物品ID是: {publishedFileId}", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Cleared before the close request, which CanCloseDialog would refuse while set.
                    IsUploading = false;
                    RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
                }
                else
                {
                    ErrorMessage = "上传失败。请检查Steam是否在运行，或查看日志获取详细信息。";
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = $"打包或上传过程中发生严重错误: {ex.Message}";
            }
            finally
            {
                 // This runs after success, failure or an exception, re-enabling submit and
                 // recursively removing the staged copy.
                 IsUploading = false;
                 if (Directory.Exists(stagingPath))
                 {
                     Directory.Delete(stagingPath, true);
                 }
            }
        }

        /// <summary>
        /// File.Exists is only checked again when one of the notifying properties changes, not when
        /// files change on disk.
        /// </summary>
        private bool CanSubmit()=>
            !string.IsNullOrWhiteSpace(ItemTitle) && 
            !string.IsNullOrWhiteSpace(ModelPath) &&
            File.Exists(ModelPath) &&
            !string.IsNullOrWhiteSpace(PreviewImagePath) &&
            File.Exists(PreviewImagePath) && !IsUploading;
        

        public string Title => "发布到创意工坊";

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// Closing is refused while an upload is in progress.
        /// </summary>
        public bool CanCloseDialog() => !IsUploading;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

    }
}
