/*
 * Hosts the workshop item list markup, with no logic beyond loading it.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views
{
    /// <summary>
    /// MySteamWorkshopView.xaml 的交互逻辑
    /// </summary>
    public partial class MySteamWorkshopView : UserControl
    {
        public MySteamWorkshopView()
        {
            InitializeComponent();
        }
    }
}
