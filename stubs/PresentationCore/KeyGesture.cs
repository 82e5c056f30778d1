// Stand-in for WPF's PresentationCore, which Mono does not have. It lets the helper process VoiceChanger.Down
// (and the tests) load VoiceItem (its KeyGesture field) under Mono; it is only copied beside them and compiled
// against by nothing. On Windows the real PresentationCore from the GAC is loaded instead.
namespace System.Windows.Input
{
    public partial class KeyGesture
    {
    }
}
