/*
 * Retention window shown on close, whose hyperlinks open in the default browser rather than inside
 * the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace VoiceChanger.Pay.View
{
    /// <summary>
    /// CloseRetentionView.xaml 的交互逻辑
    /// </summary>
    public partial class CloseRetentionView : Window
    {
        public CloseRetentionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the absolute URI to the shell, then sets Handled so WPF does not navigate as
        /// well.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
            e.Handled = true;
        }
    }
}
