/*
 * Code-behind for the recording voice-change view; it only builds the content defined in XAML.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;

public partial class RecordingVoiceChangeView : UserControl
{
    public RecordingVoiceChangeView()
    {
        InitializeComponent();
    }
}
