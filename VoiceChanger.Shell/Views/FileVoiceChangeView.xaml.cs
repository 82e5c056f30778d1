/*
 * Code-behind for the file voice-change control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;

/// <summary>
/// FileVoiceChangeView.xaml 的交互逻辑
/// </summary>
public partial class FileVoiceChangeView : UserControl
{
    public FileVoiceChangeView()
    {
        InitializeComponent();
    }
}
