/*
 * Shows a localized tip dialog. The caller passes language keys as dialog parameters, and these
 * become display text when the dialog opens. Confirm closes the dialog with OK and Close closes it
 * with Cancel.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class MessageTipsViewModel : ViewModelBase, IDialogAware
    {
        public MessageTipsViewModel()
        {
        }

        public string Title { get; set; }

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Each of the three parameters carries a language key, not display text.
            // LanguageHelper resolves each key once, when the dialog opens.
            this.Title = LanguageHelper.GetValue(parameters.GetValue<string>("Key_Title"));
            this.Message = LanguageHelper.GetValue(parameters.GetValue<string>("Key_Message"));
            this.ConfirmTxt = LanguageHelper.GetValue(parameters.GetValue<string>("Key_Confirm"));
        }

        [ObservableProperty]
        private string _message;
        [ObservableProperty]
        private string _confirmTxt;

        [RelayCommand]
        private void Confirm()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
    }
}
