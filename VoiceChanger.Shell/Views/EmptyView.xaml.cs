/*
 * Code-behind for a user control that does nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;
/// <summary>
/// EmptyView.xaml 的交互逻辑
/// </summary>
public partial class EmptyView : UserControl
{
    public EmptyView()
    {
        InitializeComponent();
    }

  
}
