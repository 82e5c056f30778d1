// Stand-in for HandyControl: the LoadingCircle busy indicator the QR-code pay panel shows; it draws through the
// style LoadingCircleLarge in Themes/LoadingCircle.xaml.
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public partial class LoadingCircle : Control
    {
    }
}
