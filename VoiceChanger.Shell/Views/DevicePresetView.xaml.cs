/*
 * Code-behind for the device preset dialog (choose microphone and speaker at first start); its layout and bindings are in XAML.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;

public partial class DevicePresetView : UserControl
{
    public DevicePresetView()
    {
        InitializeComponent();
    }
}
