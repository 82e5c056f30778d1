/*
 * Window code-behind that loads its XAML layout and closes the window itself when the close
 * button's Click handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace VoiceChanger.Shell.Views.Dialog
{
    /// <summary>
    /// UploadWorkshopWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadWorkshopWindow : Window
    {
        public UploadWorkshopWindow()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
