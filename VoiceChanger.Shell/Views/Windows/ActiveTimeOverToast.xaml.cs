/*
 * Toast shown when active time runs out. One button only closes it. The other opens the membership
 * page, tagged with the selected item's Id, and then closes.
 */
using System.Windows;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views.Windows
{
    /// <summary>
    /// ActiveTimeOverToast.xaml 的交互逻辑
    /// </summary>
    public partial class ActiveTimeOverToast : Window
    {
        /// <summary>
        /// Must be set before the membership button is clicked, because that handler reads its Id.
        /// </summary>
        public VoiceItem SelectedItem { get; set; }
        public ActiveTimeOverToast()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            UserAccountHelper.ShowVipView("vip_page","click","ActivePage",SelectedItem.Id,null);
            this.Close();
        }
    }
}
