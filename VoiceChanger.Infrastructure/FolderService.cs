/*
 * Picks folders and audio files through modal Windows Forms dialogs, and builds paths under the
 * roaming AppData folder for model files and sound-effect assets. The path methods only join
 * strings; they neither create folders nor check that they exist.
 */
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Enums;
using System;
using System.IO;

namespace VoiceChanger.Infrastructure
{
    public class FolderService : IFolderService
    {
      
        /// <summary>
        /// Works like FolderPickerService.PickFolder, but the prompt is a fixed Chinese string
        /// rather than a localized key.
        /// </summary>
        public string PickFolder()
        {
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "请选择一个文件夹",
                ShowNewFolderButton = true
            };
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                return dialog.SelectedPath;
            }
            return string.Empty;
        }

        
        public string PickAudioFile()
        {
            using var dialog = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = "Audio Files|*.mp3;*.wav;*.flac;*.aac;*.ogg;*.m4a"
            };
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.FileName))
            {
                return dialog.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// This is the same folder in which OnnxFileService looks for the model file.
        /// </summary>
        public string GetOnnxFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlavexVoiceChange", "NetOx");
        }

        /// <summary>
        /// Each handled VoiceType maps to a subfolder with the same name. Values the switch does
        /// not list leave the name empty.
        /// </summary>
        public string GetSoundEffectFolder(VoiceType voiceType)
        {
            var name = "";
            switch (voiceType)
            {
                case VoiceType.NetVi:
                    name = "NetVi";
                    break;
                case VoiceType.MineVideo:
                    name = "MineVideo";
                    break;
                case VoiceType.Ambient:
                    name = "Ambient";
                    break;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlavexVoiceChange", name);
        }
    }
}
