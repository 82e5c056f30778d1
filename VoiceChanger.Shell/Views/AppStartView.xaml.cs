/*
 * Code-behind for a startup window that loads its XAML. SetProgressBarValue uses
 * Dispatcher.Invoke, so a caller on any thread runs it synchronously on the window's UI thread.
 */
using HandyControl.Controls;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views
{
    /// <summary>
    /// AppStartView.xaml 的交互逻辑
    /// </summary>
    public partial class AppStartView : System.Windows.Window
    {



        public AppStartView()
        {

            InitializeComponent();
        }

        /// <summary>
        /// 界面显示调整
        /// </summary>
        /// <param name="value"></param>
        public void SetProgressBarValue(int value)
        {
            this.Dispatcher.Invoke(() =>
            {
                progressBar.Value = value;
            });
        }

    
        
    }
}
