// Stand-in for HandyControl: the SearchBar and the HandyControl TextBox that the shortcut recorder
// (ShortcutCaptureBehavior) finds inside it.
namespace HandyControl.Controls
{
    public partial class SearchBar : System.Windows.Controls.TextBox
    {
    }

    public partial class TextBox : System.Windows.Controls.TextBox
    {
    }
}
