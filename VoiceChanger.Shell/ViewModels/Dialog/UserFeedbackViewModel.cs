/*
 * Asks the user for feedback and offers three choices: writing a store review, filling in a
 * questionnaire, or being reminded later. All three close with OK, while the Close command closes
 * with Cancel. Opening the dialog records "hasFeedback" in the local store before any choice is
 * made. The review page only opens on Microsoft Store builds; on other platforms the review choice
 * simply closes.
 */
using CommunityToolkit.Mvvm.Input;
using Torlavex.AppBase;
using Torlavex.Models.App;
using Prism.Services.Dialogs;
using System;
using System.Diagnostics;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class UserFeedbackViewModel : ViewModelBase, IDialogAware
    {
        private readonly IDialogService _dialogService;
        private readonly ISteamPlatformService _steam;

        public string Title => "用户反馈建议";

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // This is set as soon as the dialog opens, so the flag holds even if the user
            // dismisses it.
            AppManager.Current.DataManager.LocalStore.TrySet("hasFeedback", true);
        }

        public UserFeedbackViewModel(IDialogService dialogService, ISteamPlatformService steam)
        {
            _dialogService = dialogService;
            _steam = steam;
        }

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        [RelayCommand]
        private void GotoComment()
        {
            // On other platforms this skips straight to closing.
            if(AppManager.Current.AppInfo.Platform==PublishPlatform.MicrosoftStore)
            {
                string productId = "YOUR_STORE_PRODUCT_ID";

                string reviewUrl = $"ms-windows-store://review/?ProductId={productId}";

                // UseShellExecute is needed so the shell passes the ms-windows-store protocol URI
                // to its registered handler.
                Process.Start(new ProcessStartInfo
                {
                    FileName = reviewUrl,
                    UseShellExecute = true
                });
            }

            CloseByOk();
        }

        [RelayCommand]
        private void GotoSuggestion()
        {
            // Prism's ShowDialog is modal, so this dialog only closes after the questionnaire is
            // dismissed.
            _dialogService.ShowDialog("QuestionnaireView");
            CloseByOk();
        }

        [RelayCommand]
        private void NextReminder()
        {
            CloseByOk();
        }

        /// <summary>
        /// Returning OK lets the caller tell an answered prompt apart from the Cancel sent by
        /// Close.
        /// </summary>
        void CloseByOk()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
    }
}
