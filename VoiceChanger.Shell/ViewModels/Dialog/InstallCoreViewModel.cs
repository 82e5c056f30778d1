/*
 * Drives an install progress dialog whose behaviour is chosen by two flags passed in on open. A
 * virtual-card-only install shows a timed, eased progress bar. Any run that includes the vec
 * download tracks the reported download progress instead and closes once it completes.
 * OnDialogOpened must run before the Loaded command so the flags are set when the subscription and
 * the monitor branch are chosen. The progress subscription is removed in OnDialogClosed.
 */
using CommunityToolkit.Mvvm.Input;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Shell.Tools;
using Prism.Services.Dialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class InstallCoreViewModel : ViewModelBase, IDialogAware
    {
        public string Title => "";

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog() => true;
        public void OnDialogClosed()
        {
            ConfigDownHelp.BaseOnnxProgressAction -= ConfigDownHelp_BaseOnnxProgressAction;
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            _virtualCard = parameters.GetValue<bool>("virtualCard");
            _vecDownload = parameters.GetValue<bool>("vecDownload");
        }

        private Boolean _virtualCard = false;
        private Boolean _vecDownload = false;
        /// <summary>
        /// Set by the progress handler and polled by the monitor loop.
        /// </summary>
        private Boolean _vecDownloadReady = false;

        [ObservableProperty]
        private int _progressValue = 0;

        public InstallCoreViewModel()
        {
        }

        [RelayCommand]
        private async Task LoadedAsync()
        {
            if(_vecDownload)
            {
                ConfigDownHelp.BaseOnnxProgressAction += ConfigDownHelp_BaseOnnxProgressAction;

            }
            await MonitorInstallCore();
     
             
        }

        /// <summary>
        /// Repeated values are dropped, except a 100 with succeeded true: after a 100 with succeeded
        /// false, it still sets the ready flag.
        /// </summary>
        private void ConfigDownHelp_BaseOnnxProgressAction(int progress, bool succeeded)
        {
            if (ProgressValue == progress && !(progress == 100 && succeeded))
                return;
            ProgressValue = progress;

            // Ready only when progress reaches 100 and succeeded is true; & on two bools is a
            // logical AND.
            if(ProgressValue == 100 &succeeded)
            {
                _vecDownloadReady = true;
            }
        }

        private async Task MonitorInstallCore()
        {
             // When both flags are false, no branch runs and this method never raises
             // RequestClose.
             if (_virtualCard&&_vecDownload==false)
           {
                var totalSteps = 30;
                for (var i = 1; i <= totalSteps; i++)
                {
                    var t = (double)i / totalSteps;
                    // Cosine easing over 30 one-second steps. Step 1 gives 0, step 15 has t at 0.5
                    // and gives 50, and step 30 gives 100, so the bar moves slowest at both ends
                    // over about 30 seconds.
                    var eased = 0.5 * (1 - Math.Cos(Math.PI * t));
                    ProgressValue = (int)(eased * 100);
                    await Task.Delay(1000);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
                });
            }
            else if(_virtualCard == false && _vecDownload==true)
            {
                // Polls every half second until the handler reports completion, then waits five
                // more seconds before closing, with no timeout on the wait.
                while (!_vecDownloadReady)
                {
                    await Task.Delay(500);
                }
                await Task.Delay(5000);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
                });

            }
            else if(_virtualCard  && _vecDownload)
            {
                while (!_vecDownloadReady)
                {
                    await Task.Delay(500);
                }
                await Task.Delay(5000);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
                });

            }
        }
    }
}
