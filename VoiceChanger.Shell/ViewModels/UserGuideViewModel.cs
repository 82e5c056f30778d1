/*
 * Drives a guide screen with a side menu of two topics that both show the same content view. Each
 * entry carries a GuideType, which is passed as the "DataKey" navigation parameter so that the
 * view can pick what it shows. Navigate keeps at most one entry active and sends
 * GuideContentRegion to the entry's view. The constructor fills the menu, so NavigateFirstMenuItem
 * can be called as soon as the region exists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;
using VoiceChanger.GuiResources.Enum;

namespace VoiceChanger.Shell.ViewModels
{
    /// <summary>
    /// 引导页面(广播平台)
    /// </summary>
    public partial class UserGuideViewModel : NavigationViewModel
    {
        /// <summary>
        /// Used to request navigation in "GuideContentRegion", which must already be registered
        /// when Navigate runs.
        /// </summary>
        public readonly IRegionManager _regionManager;
        /// <summary>
        /// 菜单列表
        /// </summary>
        [ObservableProperty]
        ObservableCollection<MenuItemViewModel> _toolbarMenus = new ObservableCollection<MenuItemViewModel>();
        public UserGuideViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            LoadUIData();
        }

        #region UI
        /// <summary>
        /// Called once from the constructor; calling it again would add duplicate entries.
        /// </summary>
        public void LoadUIData()
        {
            ToolbarMenus.Add(new MenuItemViewModel
            {
                Title = Torlavex.AppBase.AppManager.Current.AppName,
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/guide/ic_voice.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/guide/ic_voice-1.png",
                CommandParameter = "GuideContentView",
                GuideType = GuideTypeEnum.Real
            });

            ToolbarMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("key_guide_window"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/guide/ic_windows.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/guide/ic_windows-1.png",
                CommandParameter = "GuideContentView",
                GuideType = GuideTypeEnum.Windows
            });
        }

        /// <summary>
        /// 导航到菜单的第一项
        /// </summary>
        public void NavigateFirstMenuItem()
        {
            // Does nothing on an empty menu; otherwise it goes through the same command path as a
            // click, so the highlighting and the report happen as well.
            if (ToolbarMenus.Any())
            {
                var firstMenuItemVm = ToolbarMenus.First();
                NavigateCommand.Execute(firstMenuItemVm);
            }
        }
        #endregion

        #region 事件

        /// <summary>
        /// 导航
        /// </summary>
        /// <param name="obj"></param>
        [RelayCommand]
        private void Navigate(MenuItemViewModel obj)
        {
            // A null entry or a blank view name is ignored before anything is reported or
            // highlighted.
            if (obj == null || string.IsNullOrWhiteSpace(obj.CommandParameter)) return;
            // The lambda runs inside SetMenuActive before the new entry is activated, so it finds
            // the previously active entry and not the one just clicked.
            SetMenuActive(obj, () => ToolbarMenus.FirstOrDefault(x => x.IsActive));

            NavigationParameters parameters = new NavigationParameters();
            // The enum name, for example "Real" or "Windows", is the value the content view receives.
            parameters.Add("DataKey", obj.GuideType.ToString());

            // Navigation is requested even when the entry was already active, because
            // SetMenuActive returning early does not stop this method.
            _regionManager.Regions["GuideContentRegion"].RequestNavigate(obj.CommandParameter, parameters);
        }

        #region 菜单
        /// <summary>
        /// 设置菜单项为选中状态
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="beforeActivedItem"></param>
        private void SetMenuActive(MenuItemViewModel menuItem, Func<MenuItemViewModel> beforeActivedItem)
        {
            // The report is sent on every call, including clicks on an entry that is already
            // active.
            AnalysisReport.AnalysisReportHelper.SendCustomReport("Guide");
            if (menuItem == null || menuItem.IsActive)
            {
                return;
            }

            // For example, with the first entry active and the second clicked, this returns the
            // first entry, which is turned off before the second is turned on, leaving exactly one
            // active entry.
            var lastActiveItem = beforeActivedItem.Invoke();
            if (lastActiveItem != null)
            {
                lastActiveItem.IsActive = false;
            }
            menuItem.IsActive = true;
        }
        #endregion

        #endregion
    }
}
