/*
 * Launches the bundled virtual audio cable setup program from the app's Assets folder, then leaves
 * the dialog open. Setup runs as a separate process that the dialog neither waits for nor tracks.
 * A missing installer or a failed launch is shown in a message box. The close command always
 * returns OK.
 */
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using System;
using System.IO;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Shell.ViewModels.Dialog
{
    public partial class VirtualCardViewModel : ViewModelBase, IDialogAware
    {
        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

        public string Title => "VirtualCardView";

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// 构造
        /// </summary>
        public VirtualCardViewModel()
        {
        }

        [RelayCommand]
        private void Install()
        {
            try
            {
                // 最简单的方式 - 直接运行而不获取PID
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // The path is resolved against the application's base directory, not the current
                // working directory.
                string setupPath = Path.Combine(baseDir, "Assets", "vac470", "setup.exe");

                if (File.Exists(setupPath))
                {
                    // UseShellExecute lets the shell start the program and handle any elevation it
                    // asks for. The working directory is set to the installer's folder so that
                    // relative paths inside setup resolve next to it.
                    var psi = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = setupPath,
                        UseShellExecute = true,
                        WorkingDirectory = Path.GetDirectoryName(setupPath),
                    };

                    // The returned Process is discarded, so the outcome of the installation is
                    // never observed.
                    System.Diagnostics.Process.Start(psi);
                }
                else
                {
                    MsgHelper.ShowInfo("安装程序未找到!", false);
                }
            }
            catch (Exception ex)
            {
                // Launch failures, such as a refused elevation prompt, are reported here instead
                // of propagating out of the command.
                MsgHelper.ShowError(ex.Message, false);
            }
        }

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
    }
}
