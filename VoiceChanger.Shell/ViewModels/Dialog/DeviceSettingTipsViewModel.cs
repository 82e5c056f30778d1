/*
 * View model for a tips dialog that holds no state. It only reports which way the user left it.
 */
using Prism.Services.Dialogs;
using CommunityToolkit.Mvvm.Input;
using System;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class DeviceSettingTipsViewModel : IDialogAware
    {

        public string Title => "";

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

        [RelayCommand]
        private void GotoSetting()
        {
            // OK tells the caller the user chose to go to the settings; Close reports Cancel.
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
    }
}
