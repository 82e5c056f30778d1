/*
 * Feedback window code-behind that creates its own view model and forwards typed text to it.
 */
using System.Windows;
using System.Windows.Controls;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views;
public partial class FeedBackView : Window
{
    public FeedBackView()
    {
        InitializeComponent();
        // The view model gets a reference back to this window through ThisWindow.
        this.DataContext = new FeedBackViewModel() { ThisWindow = this };
    }

    /// <summary>
    /// Both handlers do nothing if DataContext has been replaced by something other than a
    /// FeedBackViewModel. This one feeds the suggestion search and the other feeds the main search.
    /// </summary>
    private void OnSearchSuggestTextChanged(object sender, TextChangedEventArgs e)
    {
        TextBox textBox = sender as TextBox;
       
        if (this.DataContext is FeedBackViewModel viewModel)
        {
            viewModel.OnSearchSuggestTextChanged(textBox.Text);
        }
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        TextBox textBox = sender as TextBox;

        if (this.DataContext is FeedBackViewModel viewModel)
        {
            viewModel.OnSearchTextChanged(textBox.Text);
        }
    }
}
