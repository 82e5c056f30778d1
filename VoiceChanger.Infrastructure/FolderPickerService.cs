/*
 * Shows modal Windows Forms dialogs to pick a folder or an audio file and returns the chosen path,
 * or an empty string when the user cancels. Both calls block until the dialog closes and need an
 * STA thread.
 */
using Torlavex.AppBase;
using System.Timers;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;

namespace VoiceChanger.Infrastructure
{
    public class FolderPickerService: IFolderPickerService
    {
      
        public string PickFolder()
        {
            using var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = LanguageHelper.GetValue("key_folder_choose"),
                ShowNewFolderButton = true
            };
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                return dialog.SelectedPath;
            }
            return string.Empty;
        }

     
        /// <summary>
        /// The filter shows only six audio extensions. A cancel, or an empty file name, returns an
        /// empty string.
        /// </summary>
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
    }
}
