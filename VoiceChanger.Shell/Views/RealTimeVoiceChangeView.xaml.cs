/*
 * Code-behind for the real-time voice effect list. It passes the HandyControl search bar's text to
 * the view model, keeps the bar's clear button and placeholder in step with that text, and asks
 * for the next page when the scroll viewer reaches its bottom. Both search handlers share
 * currentSearchText, so text already handled by either one is ignored. Paging only starts after
 * Loaded has set _isUiInitialized, and Loaded also subscribes, once however often it runs, to the
 * view model's RequestScrollToTop event.
 */
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.Models;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.ViewModels;
using VoiceChanger.Common.Help;
using Torlavex.AppBase;

namespace VoiceChanger.Shell.Views;

public partial class RealTimeVoiceChangeView : UserControl
{
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Stays false until Loaded fires, so scroll events raised during the first layout pass do not
    /// start page loads.
    /// </summary>
    private bool _isUiInitialized = false;
    public RealTimeVoiceChangeView(IEventAggregator eventAggregator)
    {
        InitializeComponent();
        _eventAggregator = eventAggregator;
        this.Loaded += async (s, e) => 
        {
            _isUiInitialized = true;
            if (this.DataContext is RealTimeVoiceChangeViewModel viewModel)
            {
                viewModel.RequestScrollToTop -= ViewModel_RequestScrollToTop;
                viewModel.RequestScrollToTop += ViewModel_RequestScrollToTop;
            }
        };
    }

    /// <summary>
    /// Reads the current vertical offset and scrolls to that same offset, so the list keeps its
    /// place when the view model raises RequestScrollToTop.
    /// </summary>
    private void ViewModel_RequestScrollToTop()
    {
        if (MainScrollViewer != null)
        {
            double offsetBeforeScroll = MainScrollViewer.VerticalOffset;
            MainScrollViewer.ScrollToVerticalOffset(offsetBeforeScroll);
        }
    }


    /// <summary>
    /// Last text sent to the view model; both search handlers share it, so identical text in either
    /// bar sends nothing new.
    /// </summary>
    private string currentSearchText = string.Empty;
    private void SearchBarCustomVerify_TextChanged(object sender, TextChangedEventArgs e)
    {
        var searchBar = sender as HandyControl.Controls.SearchBar;
        // The inner parts are found by their template names; if the template has no PART_TextBox,
        // the handler does nothing.
        var textBox = searchBar.Template.FindName("PART_TextBox", searchBar) as TextBox;
        if (textBox == null) return;

        var clearButton = searchBar.Template.FindName("PART_ClearButton", searchBar) as Button;
        var placeholder = searchBar.Template.FindName("PART_Placeholder", searchBar) as TextBlock;

        var text = textBox.Text;
        // A repeat of the same text, for example "abc" after "abc", stops here before any part or
        // the view model is touched.
        if (text.Equals(currentSearchText)) return;
        currentSearchText = text;
        // Empty text shows the placeholder and hides the clear button; any other text does the
        // reverse.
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

        if (this.DataContext is RealTimeVoiceChangeViewModel viewModel)
        {
            viewModel.OnSearchTextChanged(text);
        }
    }
    
    private void SearchBarCustomVerify_free_TextChanged(object sender, TextChangedEventArgs e)
    {
        var searchBar = sender as HandyControl.Controls.SearchBar;
        var textBox = searchBar.Template.FindName("PART_TextBox", searchBar) as TextBox;
        if (textBox == null) return;
        // On the one publish platform checked here, a VIP account or device returns early, so this
        // bar neither updates its parts nor searches for such users.
        if (AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.Evritra)
        {
            if(AccountOrDeviceManage.Instance.IsAccountOrDeviceVip()) return;
        }
        
        var clearButton = searchBar.Template.FindName("PART_ClearButton", searchBar) as Button;
        var placeholder = searchBar.Template.FindName("PART_Placeholder", searchBar) as TextBlock;

        var text = textBox.Text;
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

        if (this.DataContext is RealTimeVoiceChangeViewModel viewModel)
        {
            viewModel.OnSearchTextChanged(text);
        }
    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    
    private async void ScrollViewer_ScrollChangedAsync(object sender, ScrollChangedEventArgs e)
    {
        var scrollViewer = sender as ScrollViewer;
        // Paging needs both a RealTimeVoiceChangeViewModel data context and a finished Loaded.
        if (this.DataContext is RealTimeVoiceChangeViewModel viewModel && _isUiInitialized)
        {
            // 检查是否滚动到底部
            if (!viewModel.IsLoadingMore && viewModel._hasMoreData &&
                scrollViewer.VerticalOffset + scrollViewer.ViewportHeight >= scrollViewer.ExtentHeight)
            {
                // Loads only when nothing is loading, more data remains, and offset plus viewport
                // height reaches the extent; e.g. offset 600 + viewport 400 >= extent 1000
                // triggers one load.
                await viewModel.LoadNextPage();
            }
        }
    }
}
