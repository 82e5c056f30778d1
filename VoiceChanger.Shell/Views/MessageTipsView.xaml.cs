/*
 * Code-behind for the message dialog with a confirm button; its layout and bindings are in XAML.
 */
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views;

public partial class MessageTipsView : UserControl
{
    public MessageTipsView()
    {
        InitializeComponent();
    }
}
