/*
 * Dialog for picking audio. It creates its own UpMusicViewModel, cuts search input to ten
 * characters before passing it on, and closes when the view model raises OnWindowClosed. The
 * chosen item is left in SeleVoiceItem for the caller to read after the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views
{
    /// <summary>
    /// UpMusicView.xaml 的交互逻辑
    /// </summary>
    public partial class UpMusicView : Window
    {
        /// <summary>
        /// Stays null unless the view model closes with a non-null item; closing by the button
        /// leaves it unchanged.
        /// </summary>
        public VoiceItem SeleVoiceItem { get; set; }

        public UpMusicView()
        {
            InitializeComponent();

            var viewModel = new UpMusicViewModel();
            this.DataContext = viewModel;

            viewModel.OnWindowClosed += OnViewModelClosed;
        }

        private void OnViewModelClosed(VoiceItem result)
        {
            if (result is not null)
            {
                SeleVoiceItem = result;
            }
            Close();
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            // 最大长度为 10
            var text = textBox.Text;
            // Text longer than 10 characters is cut to its first 10, with the caret moved to the
            // end; e.g. a 12-character paste keeps its first 10 characters with the caret after
            // them.
            if (text.Length > 10)
            {
                textBox.Text = text.Substring(0, 10);
                textBox.CaretIndex = 10;
            }
            
            if (this.DataContext is UpMusicViewModel viewModel)
            {
                viewModel.OnSearchTextChanged(textBox.Text);
            }
        }
    }
}
