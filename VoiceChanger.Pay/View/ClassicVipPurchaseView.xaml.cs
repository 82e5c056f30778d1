/*
 * Purchase window whose hyperlinks open their targets in the default browser instead of navigating
 * inside the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VoiceChanger.Pay.View
{
    /// <summary>
    /// ClassicVipPurchaseView.xaml 的交互逻辑
    /// </summary>
    public partial class ClassicVipPurchaseView : Window
    {
        public ClassicVipPurchaseView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shell-executes the link's absolute URI so the system browser opens it. Marking the event
        /// handled stops WPF from attempting its own navigation.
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
