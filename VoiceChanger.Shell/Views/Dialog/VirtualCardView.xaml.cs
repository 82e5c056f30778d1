/*
 * Code-behind for the virtual card control; construction only loads the XAML layout with its close
 * button.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views.Dialog
{
    /// <summary>
    /// VirtualCardView.xaml 的交互逻辑
    /// </summary>
    public partial class VirtualCardView : UserControl
    {
        public VirtualCardView()
        {
            InitializeComponent();
        }
    }
}
