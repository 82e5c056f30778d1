/*
 * Drives the real-time voice picker. On construction it loads the voice catalogue, builds the
 * category menus, favourites and most recent pick, sets up the free-trial state and shows the
 * first page of results, and reads the chosen microphone's volume in the background. Every filter
 * change (category tab, sort group or search text) resets the shared paging state (_currentPage,
 * _hasMoreData, IsLoadingMore) and reloads page 1 through LoadPageDataAsync, which appends slices
 * of the filtered list on the UI dispatcher. A chosen voice goes through SelectItemAsync, which
 * checks the IsCanHandle gate, any switch in progress and access, then publishes the change event
 * and records the voice as recent; ToggleComplated later clears the progress marker. Free access
 * is recomputed from membership, platform and a DispatcherTimer countdown that sets items'
 * IsFreeActive when the trial ends.
 */
using AnalysisReport;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NAudio.CoreAudioApi;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.Models;
using Torlavex.Models.App;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Shortcut;
using VoiceChanger.GuiResources.Enum;
using VoiceChanger.Infrastructure.Manager;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Shell.ViewModels.Dialog;
using VoiceChanger.Shell.Views;
using VoiceChanger.Shell.Views.Dialog;
using static VoiceChanger.Shell.Tools.ConfigDownHelp;
using static VoiceChanger.Shell.Tools.FavourtyHelp;
using static VoiceChanger.Shell.Tools.PathUtils;
using static VoiceChanger.Shell.Tools.RealsTimesHelp;
using static VoiceChanger.Shell.Tools.SearcHelp;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class RealTimeVoiceChangeViewModel : VoiceBaseViewModel
    {
        /// <summary>
        /// Raised after page 1 has been laid out, so the view can scroll its list back to the top.
        /// </summary>
        public event Action RequestScrollToTop; // 事件
        /// <summary>
        /// Favourite voices as last read from disk. It is reloaded after every favourite toggle and
        /// selection, and it is the source list when the favourites tab is shown.
        /// </summary>
        private List<VoiceItem> FaviourtyList = new List<VoiceItem>();
        public VoiceItem TestItem { get; set; } = TestHelper.InitTestModel();
        /// <summary>
        /// 当前搜索的文本
        /// </summary>
        [ObservableProperty]
        private string _inputText = string.Empty;
        /// <summary>
        /// Starts at the full free period. The trial refresh and each countdown tick overwrite it
        /// with the time that remains.
        /// </summary>
        [ObservableProperty]
        private TimeSpan _countDownTimeSpan = ActiveHelpSet.FreeActiveTimeSpan;
        /// <summary>
        /// 类别模型
        /// </summary>
        private VoiceCategoryModel CategoryModel;
        /// <summary>
        /// 音源
        /// </summary>
        [ObservableProperty]
        private VoiceItemCategory _selectedCategory = VoiceItemCategory.All;
        /// <summary>
        /// 排序
        /// </summary>
        [ObservableProperty]
        private SortGroup _seleSortGroup;

        /// <summary>
        /// 经典起状态
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SortGroup> _classicCategoryMenus = new ObservableCollection<SortGroup>();
        /// <summary>
        /// Ai音源状态
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SortGroup> _aiCategoryMenus = new ObservableCollection<SortGroup>();
        /// <summary>
        /// 收藏状态
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SortGroup> _faviourtyMenus = new ObservableCollection<SortGroup>();
        /// <summary>
        /// The paged list the view shows. Pages are appended to it, and it is cleared whenever a
        /// filter changes.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<VoiceItem> _itemMenus = new ObservableCollection<VoiceItem>();
        /// <summary>
        /// Filled only for the workshop tab, apart from ItemMenus.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<WorkshopItemViewModel> _steamVoiceItems = new ObservableCollection<WorkshopItemViewModel>();

        [ObservableProperty]
        private ObservableCollection<VoiceItem> _freeItemMenus = new ObservableCollection<VoiceItem>();

        /// <summary>
        /// True only on Microsoft Store builds for a non-member who has claimed the trial, and it
        /// stays true after the trial runs out.
        /// </summary>
        [ObservableProperty]
        private bool _isMicrosoftCountdownVisible;

        /// <summary>
        /// Decides whether the voices in LimitActiveList are unlocked; RefreshFreeItemActiveState
        /// copies it into their IsFreeActive.
        /// </summary>
        [ObservableProperty]
        private bool _isFreeItemMenusAvailable;

        private readonly VoiceChanger.Core.Abstractions.ISteamWorkshopService _steamWorkshopService;
        private readonly IDialogService _dialogService;

        public RealTimeVoiceChangeViewModel(IEventAggregator eventAggregator, GlobalKeyboardHookService hookService, VoiceChanger.Core.Abstractions.ISteamWorkshopService steamWorkshopService, VoiceChanger.Core.Abstractions.IAppConfigProvider appConfigProvider, IDialogService dialogService) : base(eventAggregator, hookService, appConfigProvider)
        {
            _dialogService = dialogService;
            _steamWorkshopService = steamWorkshopService;
            // Subscribes before any selection can start, so the progress marker set in
            // SelectItemAsync is cleared whenever the switch reports back.
            ToggleCompletedEventExtensions.RegisterToggleCompleted(_eventAggregator, ToggleComplated);
            _selectItemHandler = SelectItemAsync;
            // Not awaited, so the constructor returns while the catalogue is still loading and the
            // view starts with empty lists.
            LoadUIDataAsync();
            VoiceChannelVolume();
        }

        [RelayCommand]
        private void WindowLoaded()
        {
            AnalysisReportHelper.SendPageEvent("RealTimePage", "visit", "", "");
            // HasSetLastRecentlySele becomes true only after a first page has been shown. On a
            // later visit the recent voice is therefore applied again, to the whole catalogue,
            // without waiting for a page load.
            if (HasSetLastRecentlySele)
            {
                ChangeItemToSele();
            }
        }
        /// <summary>
        /// Picks the most recently used voice and falls back to the first catalogue entry when
        /// there is no history, so the catalogue must not be empty then. History is read on a
        /// worker thread; the selection is made after the await.
        /// </summary>
        public async void ChangeItemToSele()
        {
            LastRecentlyItem = await Task.Run(() =>
            {
                var recently = GetRecentlyData(VoiceRecentlyUsedPath);
                if (recently != null && recently.Count > 0)
                {
                    return recently.First();
                }
                else return TotalContentList.First();
            });
            SetChanageSele(TotalContentList, LastRecentlyItem);
        }
        [RelayCommand]
        private void UploadToWorkshop()
        {
            AnalysisReportHelper.SendPageEvent("WorkshopPage", "visit", "", "");
            // Opens the upload window modally; the command does not return until the window
            // closes.
            var vm = new UploadWorkshopViewModel(_steamWorkshopService);
            var win = new UploadWorkshopWindow { DataContext = vm };
            win.ShowDialog();
        }
        [RelayCommand]
        void deletItem(Core.Models.VoiceItem voiceItem)
        {
        }
        /// <summary>
        /// Runs start-up in a fixed order. The catalogue must be in TotalContentList before free
        /// flags, categories and favourites are derived from it, and paging is reset last so page 1
        /// is built from the finished lists. An exception stops the sequence at that step and is
        /// discarded.
        /// </summary>
        public async void LoadUIDataAsync()
        {
            try
            {
                IsLoading = true;
                var result = await GetRealTimeDataAsync();
                // A null result becomes an empty list, so every later step has a list to iterate.
                TotalContentList = result ?? new List<VoiceItem>();
                ShowFreeActive();
                await InitCategoriesAndOtherLists();
                GetFreeData();
                RefreshFreeStateAndStartCountdown();
                _currentPage = 1;
                _hasMoreData = true;
                IsLoadingMore = false;
                ResultItemList.Clear();
                ItemMenus.Clear();
                // Not awaited; the page itself is appended later on the dispatcher.
                LoadPageDataAsync(_currentPage);
            }
            catch (Exception ex)
            {
            }
        }
        private void GetFreeData()
        {
            // Snapshot of LimitActiveList as it is now. The collection holds the same item
            // objects, but items added to the source list later appear only when this runs again.
            FreeItemMenus = new ObservableCollection<VoiceItem>(ConfigDownHelp.LimitActiveList);
        }
        private async Task LoadWorkshopItemsAsync()
        {
            // IsLoadingMore stays true for the whole query, so scroll-triggered loads are ignored
            // until finally clears it.
            IsLoadingMore = true;
            SteamVoiceItems.Clear();
            try
            {
                var queryResult = await _steamWorkshopService.QueryItemsAsync();
                // A null or empty result leaves the workshop list empty, and a failed query is
                // discarded with the same result.
                if (queryResult != null && queryResult.Items.Any())
                {
                    var workshopViewModels = queryResult.Items.Select(item => new WorkshopItemViewModel(item, _steamWorkshopService)).ToList();
                    AddRange(SteamVoiceItems, workshopViewModels);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
        /// <summary>
        /// The most recently used voice found during initialisation, or null when there is no
        /// history. RefreshUiAAfterLoadPage applies it once.
        /// </summary>
        VoiceItem LastRecentlyItem;

        private async Task InitCategoriesAndOtherLists()
        {
            try
            {
                // Builds the category model on a worker thread and returns it with a copy of the
                // classic groups. The UI-bound collections are therefore touched only after the
                // await, back on the calling thread.
                var (categoryModel, classicCategoryMenus) = await Task.Run<(VoiceCategoryModel, List<SortGroup>)>(() =>
                {
                    // 耗时 IO & 计算
                    var model = GetTotleList(TotalContentList);
                    // Marks the first classic group selected so the menu opens on it; this expects
                    // at least one classic group.
                    model.Classic.FirstOrDefault().IsSelected = true;
                    var classicMenus = model.Classic.ToList();
                    return (model, classicMenus);
                });

                CategoryModel = categoryModel;

                // UI 更新
                ClassicCategoryMenus.Clear();
                AddRange(ClassicCategoryMenus, classicCategoryMenus);
                SelectCategoryMenus = ClassicCategoryMenus;
                // While IsFirstEnter is still set, OnSeleSortGroupChanged returns at once, so this
                // assignment does not start a page load of its own. LoadUIDataAsync loads page 1
                // after this method finishes.
                SeleSortGroup = SelectCategoryMenus.FirstOrDefault();
                // UI 更新收藏列表
                FaviourtyList = await Task.Run(() =>
                {
                    return RealsTimesHelp.GetVoiceListRecnyFaviourtyData();
                });
                LastRecentlyItem = await Task.Run(() =>
                {
                    var recently = GetRecentlyData(VoiceRecentlyUsedPath);
                    if (recently != null && recently.Count > 0)
                    {
                        return recently.First();
                    }
                    else return null;
                });


                // Cleared so that the first page shown afterwards restores LastRecentlyItem
                // exactly once.
                HasSetLastRecentlySele = false;
                // From here on, a change of sort group reloads the list.
                IsFirstEnter = false;
                await Task.Run(() =>
                {
                    BindMineVoiceItemCommands(TotalContentList);
                });
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Dispatches on the category read at entry. Any category other than these three loads
        /// nothing.
        /// </summary>
        private async Task LoadPageDataAsync(int page)
        {
            var selectedCategory = SelectedCategory;
            switch (selectedCategory)
            {
                case VoiceItemCategory.All:
                    await LoadAllPageDataAsync(page);
                    break;
                case VoiceItemCategory.Faviourty:
                    await LoadFavoritePageDataAsync(page);
                    break;
                case VoiceItemCategory.SteamWorkshop:
                    await LoadSteamWorkshopPageDataAsync(page);
                    break;
            }
        }
        private async Task LoadAllPageDataAsync(int page)
        {
            var totalList = TotalContentList;
            // Each filter works on the output of the one before: the sort group first, then the
            // search text, then ChanageSeleItemObject with the current selection. The page is
            // sliced from the result.
            totalList = await NewFillterCategrayID(TotalContentList, SeleSortGroup);
            // Filter by InputText
            totalList = await NewFilterText(totalList, InputText);
            var changeItem = ChanageSeleItemObject(totalList, CurrentSeleItem);
            totalList = changeItem;
            IsLoadingMore = true;
            int pageToLoad = page;
            if (pageToLoad == 1)
            {
                ResultItemList.Clear();
                ItemMenus.Clear();
            }
            // Pages count from 1. With a page size of 20, page 3 starts at index 40 and takes
            // items 40 to 59. A start past the end gives an empty page, which marks the end of the
            // data.
            int startIndex = (pageToLoad - 1) * _pageSize;
            var pageData = totalList.Skip(startIndex).Take(_pageSize).ToList();
            RefreshUiAAfterLoadPage(pageToLoad, pageData);
        }

        private async Task LoadFavoritePageDataAsync(int page)
        {
            var totalList = TotalContentList;
            // Favourites are read again from disk on every page load rather than taken from
            // FaviourtyList, so toggles made elsewhere show up.
            FaviourtyList = await Task.Run(() =>
            {
                return RealsTimesHelp.GetVoiceListRecnyFaviourtyData();
            });
            // The favourites tab ignores the sort group and applies only the search text.
            totalList = await NewFilterText(FaviourtyList, InputText);
            var changeItem = ChanageSeleItemObject(totalList, CurrentSeleItem);
            totalList = changeItem;
            IsLoadingMore = true;
            int pageToLoad = page;
            if (pageToLoad == 1)
            {
                ResultItemList.Clear();
                ItemMenus.Clear();
            }
            int startIndex = (pageToLoad - 1) * _pageSize;
            var pageData = totalList.Skip(startIndex).Take(_pageSize).ToList();
            RefreshUiAAfterLoadPage(pageToLoad, pageData);
        }

        private async Task LoadSteamWorkshopPageDataAsync(int page)
        {
            // Workshop results are not paged: every call reloads the whole list, whatever page is
            // asked for.
            await LoadWorkshopItemsAsync();
        }
        private void RefreshUiAAfterLoadPage(int pageToLoad, List<VoiceItem> pageData)
        {
            // An empty or null page appends nothing, leaves _currentPage unchanged and records
            // that no more data is expected. Otherwise all UI changes run as one queued dispatcher
            // action, and _currentPage is set past this page inside it, so the next page number
            // moves on only once this page has been appended, also when two page-1 loads overlap.
            if (pageData != null && pageData.Count > 0)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (pageToLoad == 1)
                    {
                        // Clearing again at apply time means page 1 always replaces whatever the
                        // list holds when the queued action runs.
                        ItemMenus.Clear();
                    }
                    AddRange(ItemMenus, pageData);
                    _currentPage = pageToLoad + 1;
                    _hasMoreData = true;
                    IsLoadingMore = false;
                    // UIItemList is seeded only once, from the first page that arrives while it is
                    // empty.
                    if (UIItemList?.Count == 0)
                    {
                        AddRange(UIItemList, pageData);
                    }
                    if (pageToLoad == 1)
                    {
                        // Forces layout of the named list and scroll viewer in the main window
                        // before asking the view to scroll, so the scroll acts on the new content.
                        if (System.Windows.Application.Current.MainWindow is Window window)
                        {
                            if (window.FindName("MainItemsControl") is ItemsControl itemsControl)
                            {
                                itemsControl.UpdateLayout();
                            }
                            if (window.FindName("MainScrollViewer") is ScrollViewer scrollViewer)
                            {
                                scrollViewer.UpdateLayout();
                            }
                        }
                        RequestScrollToTop?.Invoke();
                    }
                    // Done only after the first page is in ItemMenus, because SetRecentlySele
                    // falls back to the first item shown.
                    if (!HasSetLastRecentlySele)
                    {
                        HasSetLastRecentlySele = true;
                        SetRecentlySele(ItemMenus, LastRecentlyItem);
                    }
                }));
            }
            else
            {
                IsLoadingMore = true;
                _hasMoreData = false;
            }
        }
        /// <summary>
        /// 设置快点的效果
        /// </summary>
        /// <param name="ItemMenus"></param>
        /// <param name="Recently"></param>
        public void SetRecentlySele(ObservableCollection<VoiceItem> ItemMenus, VoiceItem Recently)
        {
            // Clears the highlight on every shown item, then looks the recent voice up by Id in
            // the full catalogue. On the platform that equals AppVersionHelp.VersionType a voice
            // that is found is selected regardless of access. Elsewhere, a locked voice for a
            // non-member is replaced by the first shown item, but only when that item is
            // Original_00. A recent entry with an empty Id selects nothing. The fallback paths
            // expect ItemMenus to be non-empty.
            foreach (var item in ItemMenus)
            {
                item.IsSelected = false;
            }
            if (Recently != null && !string.IsNullOrEmpty(Recently.Id))
            {
                var sele = TotalContentList.FirstOrDefault(item => !string.IsNullOrEmpty(item.Id) && item.Id == Recently.Id);
                if (AppManager.Current.AppInfo.Platform == VoiceChanger.Core.VersionConfigs.AppVersionHelp.VersionType)
                {
                    if (sele == null)
                    {
                        //没有历史播放的话 兜底播放serena
                        if (ItemMenus.First().Id.Equals("Original_00"))
                        {
                            SelectChanageItem(ItemMenus.First());
                        }
                    }
                    else
                    {
                        SelectChanageItem(sele);
                    }
                }
                else
                {
                    if (sele != null && !sele.IsFreeActive && !AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
                    {
                        //不是锁定播放的话 并且不是会员的话 默认播放serena
                        //明确的设置默认播放serena
                        if (ItemMenus.First().Id.Equals("Original_00"))
                        {
                            SelectChanageItem(ItemMenus.First());
                        }
                    }
                    else
                    {
                        // This branch is also reached when the recent voice is no longer in the
                        // catalogue. SelectChanageItem ignores null, so nothing is selected then.
                        SelectChanageItem(sele);
                    }
                }
            }
            else
            {
                if (Recently == null)
                {
                    //没有历史播放的话 兜底播放serena
                    if (ItemMenus.First().Id.Equals("Original_00"))
                    {
                        SelectChanageItem(ItemMenus.First());
                    }
                }
            }
        }
        public void SetChanageSele(List<VoiceItem> TotalVoice, VoiceItem Recently)
        {
            // Works like SetRecentlySele but over the full catalogue and with no access check. An
            // Id not found in TotalVoice selects nothing.
            foreach (var item in TotalVoice)
            {
                item.IsSelected = false;
            }
            if (Recently != null && !string.IsNullOrEmpty(Recently.Id))
            {
                var sele = TotalVoice.FirstOrDefault(item => !string.IsNullOrEmpty(item.Id) && item.Id == Recently.Id);
                SelectChanageItem(sele);
            }
            else
            {
                if (Recently == null)
                {
                    //没有历史播放的话 兜底播放serena
                    if (TotalVoice.First().Id.Equals("Original_00"))
                    {
                        SelectChanageItem(TotalVoice.First());
                    }
                }
            }
        }
        private bool SelectChanageItem(VoiceItem voiceItem)
        {
            // Marks the item selected and starts SelectItemAsync without awaiting it. It returns
            // false only for null, so callers can pass a failed lookup straight in.
            if (voiceItem != null)
            {
                voiceItem.IsSelected = true;
                SelectItemAsync(voiceItem);
                return true;
            }
            else return false;
        }
        public async Task LoadNextPage()
        {
            // Stops overlapping scroll requests. IsLoadingMore is shared with the page loaders,
            // which also set and clear it.
            if (IsLoadingMore) return;
            IsLoadingMore = true;
            try
            {
                await Task.Delay(100);
                // The worker thread only marshals back to the dispatcher, so LoadPageDataAsync
                // runs on the UI thread. It is awaited, and its page is queued before this method
                // resumes, so finally clears IsLoadingMore once the page is shown.
                await Task.Run(() =>
                {
                    return System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        return LoadPageDataAsync(_currentPage);
                    });

                });
            }
            finally
            {
                IsLoadingMore = false;
            }
        }

        public void FiltterCurrentSort(ObservableCollection<SortGroup> sortGroups)
        {
            // Takes the first group flagged IsSelected. The generated setter calls the change
            // handler only when the value differs, so the explicit call reloads even when the same
            // group is chosen again.
            foreach (var item in sortGroups)
            {
                if (item.IsSelected)
                {
                    SeleSortGroup = item;
                    OnSeleSortGroupChanged(item);
                    return;
                }
            }
        }
        partial void OnSeleSortGroupChanged(SortGroup value)
        {
            // Skipped while IsFirstEnter is set during initialisation. Afterwards any new sort
            // group resets paging and reloads page 1.
            if (IsFirstEnter)
            {
                return;
            }
            _currentPage = 1;
            _hasMoreData = true;
            IsLoadingMore = false;
            ResultItemList.Clear();
            ItemMenus.Clear();
            LoadPageDataAsync(_currentPage);
        }
        partial void OnSelectedCategoryChanged(VoiceItemCategory value)
        {
            // A category switch always restarts from page 1. Exceptions raised while starting the
            // load are discarded.
            try
            {
                if (ItemMenus.Count != 0)
                {
                    ResultItemList.Clear();
                    ItemMenus.Clear();
                }
                _currentPage = 1;
                _hasMoreData = true;
                IsLoadingMore = false;
                ResultItemList.Clear();
                ItemMenus.Clear();
                LoadPageDataAsync(_currentPage);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 文本变化
        /// </summary>
        /// <param name="text"></param>
        public void OnSearchTextChanged(string text)
        {
            // InputText is set first because the page loaders read it when they filter.
            InputText = text;
            _currentPage = 1;
            _hasMoreData = true;
            IsLoadingMore = false;
            ResultItemList.Clear();
            ItemMenus.Clear();
            LoadPageDataAsync(_currentPage);
        }
        /// <summary>
        /// 收藏事件
        /// </summary>
        /// <param name="selectedItem"></param>
        [RelayCommand]
        void faviourItem(VoiceItem selectedItem)
        {
            // Clearing IsCanHandle makes the next SelectItemAsync call only re-arm the flag and
            // return, so a favourite click does not also switch the voice.
            IsCanHandle = false;
            selectedItem.IsFavour = !selectedItem.IsFavour;
            // Saves the new state, then reads the favourites again so FaviourtyList matches what
            // was saved.
            SetRealVoiceFavourty(selectedItem, VoiceLocalDownloadPath);
            FaviourtyList = RealsTimesHelp.GetVoiceListRecnyFaviourtyData();
            AnalysisReportHelper.SendPageEvent("RealTimePage", "favious", selectedItem.IsFavour ? "1" : "0", selectedItem.Id);
            // On the favourites tab the list is rebuilt in full, without paging, so an
            // unfavourited voice disappears at once. IsFavour on the catalogue is then matched by
            // Id against that list. Example: unfavouriting voice A leaves it out of changeItem, so
            // A's catalogue entry gets IsFavour false.
            if (SelectedCategory == VoiceItemCategory.Faviourty)
            {
                ResultItemList.Clear();
                ItemMenus.Clear();
                var changeItem = ChanageSeleItemObject(FaviourtyList, CurrentSeleItem);
                AddRange(ItemMenus, changeItem);

                foreach (var item in TotalContentList)
                {
                    item.IsFavour = changeItem.Any(c => c.Id == item.Id);
                }
            }
        }
        /// <summary>
        /// 模型下载
        /// </summary>
        /// <param name="selectedItem"></param>
        [RelayCommand]
        async void SoundDownItemAsync(VoiceItem selectedItem)
        {
            // Uses the same IsCanHandle gate as the favourite command, so a download click is not
            // also taken as a selection.
            IsCanHandle = false;
            // A voice that is neither free-active nor covered by membership opens the membership
            // page instead of downloading.
            if (!selectedItem.IsFreeActive && !AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
            {
                UserAccountHelper.ShowVipView("vip_page", "downFile", "RealTimePage", selectedItem.Id);
                return;
            }
            OpenExeToDown(selectedItem, true);
        }
        /// <summary>
        /// 選擇某个item
        /// </summary>
        /// <param name="selectedItem"></param>
        [RelayCommand]
        public async Task SelectItemAsync(VoiceItem selectedItem)
        {
            if (selectedItem == null)
            {
                return;
            }
            bool isMicrosoft = AppManager.Current.AppInfo.Platform == PublishPlatform.MicrosoftStore;
            bool isFreeMenuItem = ConfigDownHelp.LimitActiveList?.Any(x => x.Id == selectedItem.Id) == true;
            // Uses up the one-shot block set by the favourite and download commands: the first
            // selection after one of them only re-arms IsCanHandle.
            if (!IsCanHandle)
            {
                IsCanHandle = true;
                return;
            }
            // An IsItemChanaging value strictly between 0 and 1 means a switch is in progress.
            // While either the current voice or the requested one is in that state, new selections
            // are dropped. The value is set to 0.1 below and reset to 0 by ToggleComplated.
            if (CurrentSeleItem != null && CurrentSeleItem.IsItemChanaging > 0 && CurrentSeleItem.IsItemChanaging < 1)
            {
                return;
            }
            AnalysisReportHelper.SendVoiceSelectEvent("Voice_Select", selectedItem.VoiceType.ToString(), selectedItem.Id, ConsTrans.event_state_begin);
            if (selectedItem.IsItemChanaging > 0 && selectedItem.IsItemChanaging < 1)
            {
                return;
            }
            // A locked voice opens the membership page instead, as the download button does.
            if (!selectedItem.IsFreeActive && !AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
            {
                UserAccountHelper.ShowVipView("vip_page", "select_item", "RealTimePage", selectedItem.Id);
                return;
            }
            //设置当前的handle else select 执行下载 execute download
            UserAccountHelper.HandelVoiceItem = selectedItem;
            if (!IsCanSele(selectedItem))
            {
                return;
            }
            //执行ui切换的
            ChanageSeleItem(ItemMenus, selectedItem);
            if (selectedItem.VoiceType == VoiceType.Onlinx)
            {
                // Onlinx-type voices are loaded from the user-file folder built from RealFileName,
                // so FileName is rebuilt before the change event is sent.
                selectedItem.FileName = CreatUserFilePath(selectedItem.RealFileName, ConsTrans.VoiceOnnxDirctName);
            }
            CurrentSeleItem.IsItemChanaging = 0;
            selectedItem.IsItemChanaging = 0.1;
            try
            {
                // Publishes the switch. If it throws, no completion event will clear the progress
                // marker, so it is cleared here; the method still records the voice as selected
                // and recent.
                EventExtensions.UpdateVoiceChange(_eventAggregator, selectedItem);
            }
            catch (Exception ex)
            {
                selectedItem.IsItemChanaging = 0;
            }
            SetSoundRecently(selectedItem, FavourtyHelp.VoiceRecentlyUsedPath);
            FaviourtyList = RealsTimesHelp.GetVoiceListRecnyFaviourtyData();
            // CurrentSeleItem changes only after publishing, so the in-progress check above
            // compared against the previous voice. The floating-window helper is given the same
            // voice.
            CurrentSeleItem = selectedItem;
            FloatVoiceHelp.Current.RealTimeCurrentVoice = CurrentSeleItem;
            SetActiveSeleStatue(CurrentSeleItem);
            // Rebuilt in full on the favourites tab, so the shown selection matches the favourites
            // just read.
            if (SelectedCategory == VoiceItemCategory.Faviourty)
            {
                ResultItemList.Clear();
                ItemMenus.Clear();
                var changeItem = ChanageSeleItemObject(FaviourtyList, CurrentSeleItem);
                AddRange(ItemMenus, changeItem);
            }
            AnalysisReportHelper.SendVoiceSelectEvent("Voice_Select", selectedItem.VoiceType.ToString(), selectedItem.Id, ConsTrans.event_state_succ);
        }

        private void ToggleComplated(ToggleVoiceArgs item)
        {
            // Both results clear the progress marker on the UI thread. A failure then falls back,
            // on the UI thread once the marker is cleared, to the first catalogue voice, which
            // passes through the same checks as a user selection.
            if (item.Success)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    item.Item.IsItemChanaging = 0;
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    item.Item.IsItemChanaging = 0;
                    SelectItemAsync(TotalContentList.First());
                }));
            }
        }
        protected override void DownLoadOverToSelectItem(VoiceItem voiceItem)
        {
            // HandelVoiceItem holds the last voice that reached the access check in
            // SelectItemAsync. Only that voice is selected when its download finishes; any other
            // download is just unpacked.
            if (voiceItem.Id == UserAccountHelper.HandelVoiceItem.Id)
            {
                SelectItemAsync(voiceItem);
            }
            else
            {
                UnCompassZipFile(voiceItem);
            }
        }
        protected override void OnlyDownOnnx(VoiceItem voiceItem)
        {
            UnCompassZipFile(voiceItem);
        }
        void ShowFreeActive()
        {
            SetFreeItemActive();
        }
        /// <summary>
        /// 设置可以点击到的item
        /// </summary>
        public void SetFreeItemActive()
        {
            // On Microsoft Store builds the trial state decides which free voices are active.
            // Elsewhere every LimitActiveList voice is unlocked here, with no time check.
            if (AppManager.Current.AppInfo.Platform == PublishPlatform.MicrosoftStore)
            {
                RefreshMicrosoftStoreFreeState();
                return;
            }
            else
            {
                foreach (var item in ConfigDownHelp.LimitActiveList)
                {
                    item.IsFreeActive = true;
                }
            }
        }
        /// <summary>
        /// 将试用设置为false
        /// </summary>
        public void ActiveOverToSetNoFree()
        {
            // Non-members keep only Original_00 usable once the trial ends; members keep their
            // current flags.
            if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
            {
                foreach (var item in TotalContentList)
                {
                    if (item.Id.Equals("Original_00"))
                    {
                        item.IsFreeActive = true;
                    }
                    else
                    {
                        item.IsFreeActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Microsoft Store builds start the countdown only while the claimed trial still has time left;
        /// other builds start it for non-members.
        /// </summary>
        private void RefreshFreeStateAndStartCountdown()
        {
            // Visibility and free flags are refreshed first, so the Microsoft branch below reads
            // the updated IsMicrosoftCountdownVisible and CountDownTimeSpan. StartCountdown then
            // works out the remaining time itself from the free-activity start time.
            RefreshMicrosoftStoreFreeState();

            if (AppManager.Current.AppInfo.Platform == PublishPlatform.MicrosoftStore)
            {
                if (IsMicrosoftCountdownVisible && CountDownTimeSpan > TimeSpan.Zero)
                {
                    StartCountdown();
                }
                else
                {
                    StopCountdown();
                }
            }
            else if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
            {
                StartCountdown();
            }
        }

        private void RefreshMicrosoftStoreFreeState()
        {
            // The remaining time is asked for only when the trial was claimed, and the trial
            // counts as available only while that time is above zero. Example: a non-member with a
            // claimed trial and nothing left sees the countdown with IsFreeItemMenusAvailable
            // false; with 2 hours left, both are true.
            bool isMicrosoft = AppManager.Current.AppInfo.Platform == PublishPlatform.MicrosoftStore;
            bool isVip = AccountOrDeviceManage.Instance.IsAccountOrDeviceVip();
            bool trialClaimed = UserAccountHelper.IsMicrosoftTrialClaimed();
            TimeSpan trialRemaining = trialClaimed ? UserAccountHelper.GetMicrosoftTrialRemainingTime() : TimeSpan.Zero;
            bool trialAvailable = trialRemaining > TimeSpan.Zero;

            if (trialClaimed)
            {
                CountDownTimeSpan = trialRemaining;
            }

            if (isMicrosoft)
            {
                IsMicrosoftCountdownVisible = !isVip && trialClaimed;
                IsFreeItemMenusAvailable = isVip || (!isVip && trialClaimed && trialAvailable);
            }
            else
            {
                IsMicrosoftCountdownVisible = false;
                // Outside the Microsoft Store the free menu is marked available for members and
                // non-members alike.
                IsFreeItemMenusAvailable = isVip || !isVip;
            }

            // Pushes the new availability into the items of every list.
            RefreshFreeItemActiveState();
        }

        private void ExpireMicrosoftFreeActivity()
        {
            // Called only on Microsoft Store builds. The countdown stays on screen at zero for
            // non-members who claimed the trial, and the free voices stay unlocked only for
            // members.
            StopCountdown();
            CountDownTimeSpan = TimeSpan.Zero;
            IsMicrosoftCountdownVisible = !AccountOrDeviceManage.Instance.IsAccountOrDeviceVip() && UserAccountHelper.IsMicrosoftTrialClaimed();
            IsFreeItemMenusAvailable = AccountOrDeviceManage.Instance.IsAccountOrDeviceVip();
            RefreshFreeItemActiveState();
        }

        private void RefreshFreeItemActiveState()
        {
            // An empty set when LimitActiveList is null, so only Original_00 is touched then.
            var freeIds = ConfigDownHelp.LimitActiveList == null
                ? new HashSet<string>()
                : new HashSet<string>(ConfigDownHelp.LimitActiveList.Select(x => x.Id));

            // Original_00 is always unlocked. Items whose Id is in the free list follow
            // IsFreeItemMenusAvailable, and all others keep their current IsFreeActive.
            void UpdateItems(IEnumerable<VoiceItem> items)
            {
                if (items == null)
                {
                    return;
                }

                foreach (var item in items)
                {
                    if (item.Id == "Original_00")
                    {
                        item.IsFreeActive = true;
                        continue;
                    }

                    if (freeIds.Contains(item.Id))
                    {
                        item.IsFreeActive = IsFreeItemMenusAvailable;
                    }
                }
            }

            // Each list is updated on its own, so items with the same Id that are separate objects
            // in different lists all get the same flag.
            UpdateItems(ConfigDownHelp.LimitActiveList);
            UpdateItems(TotalContentList);
            UpdateItems(ItemMenus);
            UpdateItems(FreeItemMenus);
        }

        /// <summary>
        /// The countdown timer, null when no countdown runs. It is replaced on every start, and a
        /// tick from an older instance detects this and stops itself.
        /// </summary>
        private DispatcherTimer _couponCountDownTimer;

        private void StopCountdown()
        {
            _couponCountDownTimer?.Stop();
            _couponCountDownTimer = null;
        }
        private void StartCountdown()
        {
            // Members get no countdown. For non-members any running timer is stopped first, so
            // only one ever ticks.
            if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceVip())
            {
                StopCountdown();

                DateTime installTime = UserAccountHelper.GetFreeActiveDateTime();
                // The trial ends at the stored start time plus the fixed free period. Example: a
                // 24-hour period that started 23 hours ago leaves 1 hour, shown at once and then
                // recounted every second.
                DateTime endTime = installTime.Add(ActiveHelpSet.FreeActiveTimeSpan);
                TimeSpan initialRemaining = endTime - DateTime.Now;

                // A trial that has already expired locks the voices at once, without creating a
                // timer.
                if (initialRemaining <= TimeSpan.Zero)
                {
                    if (AppManager.Current.AppInfo.Platform == PublishPlatform.MicrosoftStore)
                    {
                        ExpireMicrosoftFreeActivity();
                    }
                    else
                    {
                        CountDownTimeSpan = TimeSpan.Zero;
                        ActiveOverToSetNoFree();
                    }
                    return;
                }

                CountDownTimeSpan = initialRemaining;

                _couponCountDownTimer = new DispatcherTimer
                {
                    Interval = new TimeSpan(0, 0, 0, 1)
                };
                _couponCountDownTimer.Tick += (sender, e) =>
                {
                    // A tick from a timer that has since been replaced or cleared stops that
                    // timer, so expiry handling runs only for the current one.
                    if (sender != _couponCountDownTimer)
                    {
                        ((DispatcherTimer)sender).Stop();
                        return;
                    }

                    // The remaining time is recomputed from the clock on each tick instead of
                    // counting down a second, so a late or missed tick cannot make the display
                    // drift.
                    TimeSpan remaining = endTime - DateTime.Now;
                    if (remaining <= TimeSpan.Zero)
                    {
                        if (AppManager.Current.AppInfo.Platform == PublishPlatform.MicrosoftStore)
                        {
                            ExpireMicrosoftFreeActivity();
                        }
                        else
                        {
                            // Stopping first sets the field to null, so any later tick from this
                            // timer takes the stale-sender branch.
                            StopCountdown();
                            CountDownTimeSpan = TimeSpan.Zero;
                            ActiveOverToSetNoFree();
                        }
                    }
                    else
                    {
                        CountDownTimeSpan = remaining;
                    }
                };

                _couponCountDownTimer.Start();
            }
        }

        public void VoiceChannelVolume()
        {
            // Reads the configured microphone on a worker thread, then hands the device and its
            // volume to FloatVoiceHelp on the UI thread. Nothing changes if no input device is
            // configured or it is not among the active capture endpoints.
            try
            {
                if (AppSettings.Instance.DeviceSettings.InputDevice != null)
                {
                    Task.Run(async () =>
                    {
                        var enumerator = MMDeviceManager.Instance.DeviceEnumerator;
                        var settingsDevice = AppSettings.Instance.DeviceSettings.InputDevice;
                        var micDevice = GetDevice(enumerator, DataFlow.Capture, settingsDevice, out var micVolume);

                        if (micDevice != null)
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                FloatVoiceHelp.Current.MicVolume = micVolume;
                                FloatVoiceHelp.Current.MicDeivce = micDevice;
                            }));
                        }
                    });
                }

            }
            catch (Exception ex)
            {
            }
        }

        private MMDevice GetDevice(MMDeviceEnumerator enumerator, DataFlow dataFlow, AudioDeviceInfo settingsDevice, out int volume)
        {
            // The volume stays 0 whenever no device is found.
            volume = 0;

            if (settingsDevice == null || settingsDevice.MMDeviceID == null)
                return null;

            // Only active capture endpoints are searched, so a configured microphone that is
            // disconnected yields null.
            var devices = enumerator.EnumerateAudioEndPoints(dataFlow, DeviceState.Active);
            var device = devices.FirstOrDefault(x => x.ID == settingsDevice.MMDeviceID);


            if (device != null)
                volume = Convert.ToInt16(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);

            return device;
        }

        #region
        [RelayCommand]
        private void TestModelAction()
        {
            // Sends the fixed TestItem through the same change event a real selection publishes,
            // skipping the access checks and recent history.
            EventExtensions.UpdateVoiceChange(_eventAggregator, TestItem);
        }
        #endregion

        /// <summary>
        /// COM declaration of the Windows IInitializeWithWindow interface, through which an object
        /// is given its owner window handle.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }
    }
}
