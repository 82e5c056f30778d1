/*
 * User info window: its button closes the window and then opens the membership page with a
 * userInfo source tag.
 */
using System.Windows;
using System.Windows.Input;
using VoiceChanger.Shell.Help;

namespace VoiceChanger.Shell.Views.Windows
{
    /// <summary>
    /// UserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfo : Window
    {
        public UserInfo()
        {
            InitializeComponent();
        }
        
        private void TbAboutUs_MouseLeftButtonDown(object sender,  MouseButtonEventArgs e)
        {
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           this.Close();
           // The tag "userInfo_direct" marks this entry point apart from others, such as the
           // toast's "click".
           UserAccountHelper.ShowVipView("vip_page","userInfo_direct","userInfo","",null);
        }
    }
}
