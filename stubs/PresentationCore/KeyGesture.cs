// Stand-in for WPF's PresentationCore, for test runs under Mono only (Mono ships no WPF): a model
// that holds a field of a PresentationCore type (VoiceItem's KeyGesture) cannot load without an
// assembly of that name. Copied beside the test assembly, never referenced when compiling; on
// Windows the real assembly is used.
namespace System.Windows.Input
{
    public class KeyGesture
    {
    }
}
