/*
 * Code-behind for the user guide: on Loaded it reports a visit event for the guide page, then has
 * the view model select its first menu item.
 */
using System.Windows;
using System.Windows.Controls;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.ViewModels;
namespace VoiceChanger.Shell.Views;

public partial class UserGuideView : UserControl
{
    public UserGuideView()
    {
        InitializeComponent();
    }
    
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Sent on every Loaded, so each return to the page reports another visit.
        AnalysisReport.AnalysisReportHelper.SendPageEvent("GuidePage","visit","","");

        // 控件加载时自动选中第一个 MenuItem
        var viewModel = DataContext as UserGuideViewModel;
        if (viewModel != null)
        {
            // 调用 ViewModel 的方法来选择第一个项目
            viewModel.NavigateFirstMenuItem();
        }
    }
}
