/*
 * Membership retention window whose hyperlinks are opened in the default browser instead of inside
 * the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace VoiceChanger.Pay.View
{
    /// <summary>
    /// VipRetainView.xaml 的交互逻辑
    /// </summary>
    public partial class VipRetainView : Window
    {
        public VipRetainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shell-executes the link target so the system browser handles it, and sets Handled so WPF
        /// does no navigation of its own.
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
