/*
 * Backs the notice that a free trial was granted. The close and try-it-now commands both close the
 * dialog with the same OK result, so the opener cannot tell them apart.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torlavex.Analysis;
using Torlavex.AppBase;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Shell.Help;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class MicrosoftFeedOKViewModel : ViewModelBase, IDialogAware
    {
        public string Title => "领取免费试用成功";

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
        private void Close()
        {
            this.RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        [RelayCommand]
        private void TryItNow()
        {
            // Gives the same result as Close and does nothing else here.
            this.RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
    }
}
