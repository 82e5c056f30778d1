/*
 * Empty user control whose code-behind only builds its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views.Windows
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
