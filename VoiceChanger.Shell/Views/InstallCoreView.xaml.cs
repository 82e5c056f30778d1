/*
 * Code-behind for the dialog that installs the sound card and downloads the core model; its layout and bindings are in XAML.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;

public partial class InstallCoreView : UserControl
{
    public InstallCoreView()
    {
        InitializeComponent();
    }
}
