/*
 * Contact-service window whose bindings come from a new ContactServiceViewModel created for each
 * window instance.
 */
using System.Windows;
using VoiceChanger.Pay.ViewModel;

namespace VoiceChanger.Pay.View
{
    /// <summary>
    /// ContactServiceView.xaml 的交互逻辑
    /// </summary>
    public partial class ContactServiceView : Window
    {
        public ContactServiceView()
        {
            InitializeComponent();
            this.DataContext = new ContactServiceViewModel();
        }
    }
}
