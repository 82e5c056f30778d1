/*
 * Runs the review-for-trial prompt. Each command closes the dialog with its own result: OK for
 * going to leave a review, Yes after opening the membership page, and Cancel for closing. The
 * opener can therefore tell the choice from the result alone. The minimize command acts on the
 * hosting window directly.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torlavex.Analysis;
using Torlavex.AppBase;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Windows;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Shell.Help;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class MicrosoftFeedBackViewModel : ViewModelBase, IDialogAware
    {
        private readonly IDialogService _dialogService;
        public MicrosoftFeedBackViewModel(IDialogService dialogService)
        {
            this._dialogService = dialogService;
        }
        public string Title => "评价获取免费试用";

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
        }

        [RelayCommand]
        private void GoFeedBack()
        {
            this.RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        [RelayCommand]
        private void OpenVip()
        {
            // The membership view is requested before this dialog asks to close itself.
            UserAccountHelper.ShowVipView("vip_page", "select_item", "RealTimePage", "", null);
            this.RequestClose?.Invoke(new DialogResult(ButtonResult.Yes));
        }

        [RelayCommand]
        private void Close()
        {
            this.RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        [RelayCommand]
        private void Min()
        {
            // Finds the window whose DataContext is this view model and minimizes only the first
            // match. If no window matches, nothing happens.
            foreach (Window item in Application.Current.Windows)
            {
                if (item.DataContext == this)
                {
                    item.WindowState = WindowState.Minimized;
                    return;
                }
            }
        }
    }
}
