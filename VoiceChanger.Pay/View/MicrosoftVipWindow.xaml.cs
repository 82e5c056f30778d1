/*
 * Membership window whose only code-behind is a button that closes it.
 */
using System;
using System.Windows;
using VoiceChanger.Pay.ViewModel;

namespace VoiceChanger.Pay.View
{
    /// <summary>
    /// MicrosoftVipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MicrosoftVipWindow : Window
    {
        public MicrosoftVipWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception thrown by Close is caught and ignored, so the click never propagates an
        /// error.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
