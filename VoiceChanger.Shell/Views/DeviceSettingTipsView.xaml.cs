/*
 * Code-behind for the dialog telling that the devices need setting; its layout and bindings are in XAML.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;

public partial class DeviceSettingTipsView : UserControl
{
    public DeviceSettingTipsView()
    {
        InitializeComponent();
    }
}
