/*
 * Code-behind for the sound library list. It feeds search-bar text to SoundLibraryViewModel,
 * toggles the bar's clear button and placeholder, and loads more pages when the scroll viewer
 * reaches bottom. On Loaded it sets _isUiInitialized, loads the next page and subscribes once to
 * the model's scroll request. The Loaded, search and scroll handlers act only on a
 * SoundLibraryViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using VoiceChanger.Shell.Models;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.ViewModels;
using Torlavex.AppBase;
using VoiceChanger.Common;

namespace VoiceChanger.Shell.Views;

public partial class SoundLibraryView : UserControl
{
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// False until Loaded, so scroll events from the first layout pass do not load pages.
    /// </summary>
    private bool _isUiInitialized = false;

    public SoundLibraryView(IEventAggregator eventAggregator)
    {
        InitializeComponent();
        _eventAggregator = eventAggregator;
        
        this.Loaded += async (s, e) =>
        {
            _isUiInitialized = true;
            if(this.DataContext is SoundLibraryViewModel viewModel)
            {
                // The first page is awaited before subscribing, so a scroll request raised during
                // that load is not handled here.
                await viewModel.LoadNextPage();
                viewModel.RequestScrollToTop -= ViewModel_RequestScrollToTop;
                viewModel.RequestScrollToTop += ViewModel_RequestScrollToTop;
            }
        };
    }

    /// <summary>
    /// Scrolls to the offset the list already has, so the list does not jump when the view model
    /// asks.
    /// </summary>
    private void ViewModel_RequestScrollToTop()
    {
        // 先保存滚动位置，防止滚动到顶部
        if (listScrollView != null)
        {
            double offsetBeforeScroll = listScrollView.VerticalOffset;
            
            listScrollView.ScrollToVerticalOffset(offsetBeforeScroll);
        }
    }

    private string currentSearchText = string.Empty;
    private void SearchBarCustomVerify_TextChanged(object sender, TextChangedEventArgs e)
    {
        var searchBar = sender as HandyControl.Controls.SearchBar;
        var textBox = searchBar.Template.FindName("PART_TextBox", searchBar) as TextBox;
        var clearButton = searchBar.Template.FindName("PART_ClearButton", searchBar) as Button;
        var placeholder = searchBar.Template.FindName("PART_Placeholder", searchBar) as TextBlock;

        var text = textBox.Text;
        // Text equal to the last value returns early, so no repeat search is sent.
        if (text.Equals(currentSearchText)) return;
        currentSearchText = text;
        if (string.IsNullOrEmpty(text))
        {
            clearButton.Visibility = Visibility.Collapsed;
            placeholder.Visibility = Visibility.Visible;
        }
        else
        {
            clearButton.Visibility = Visibility.Visible;
            placeholder.Visibility = Visibility.Collapsed;
        }

        if (this.DataContext is SoundLibraryViewModel viewModel)
        {
            viewModel.OnSearchTextChanged(text);
        }
    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    private async void MainScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        var scrollViewer = sender as ScrollViewer;
        if (this.DataContext is SoundLibraryViewModel viewModel && _isUiInitialized)
        {
            // 检查是否滚动到底部
            if (!viewModel.IsLoadingMore && viewModel._hasMoreData &&
                scrollViewer.VerticalOffset + scrollViewer.ViewportHeight >= scrollViewer.ExtentHeight)
            {
                // Requests the next page only when nothing is loading, more data exists, and
                // offset + viewport height >= extent; e.g. 300 + 500 >= 800 triggers a load.
                await viewModel.LoadNextPage();
            }
        }
    }
}
