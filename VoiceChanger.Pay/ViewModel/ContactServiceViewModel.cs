/*
 * Backs the contact-service window; its only action closes the window it is handed.
 */
using System.Windows;
using System.Windows.Input;
using Torlavex.UI.Mvvm;

namespace VoiceChanger.Pay.ViewModel
{
    public class ContactServiceViewModel : UIVm
    {
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public ICommand CloseCommand => EnsureCommand<Window>(CloseHandle);

        private void CloseHandle(Window window)
        {
            window?.Close();
        }
    }
}
