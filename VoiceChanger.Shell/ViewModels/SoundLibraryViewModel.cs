/*
 * Drives the sound-effects page by loading the catalogue, its category groups, favourites, user
 * uploads and the most recently used item. It then fills ItemMenus one page at a time. Each page
 * load picks its source list by SelectedCategory: the catalogue for Recommend, filtered by sort
 * group, or a fresh reread of favourites or uploads. It filters that list by InputText, takes a
 * slice of _pageSize items and adds it on the UI dispatcher. Changing the search text, category or
 * sort group restarts at page 1, and LoadNextPage appends the following slice. Selecting an item
 * downloads it first if needed, then publishes it through the event aggregator and records it as
 * recent; playback progress events are mapped back onto the visible items.
 */
using VoiceChanger.Core.Models;
using VoiceChanger.GuiResources.Enum;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Shell.Views;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AnalysisReport;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Shortcut;


namespace VoiceChanger.Shell.ViewModels;
public partial class SoundLibraryViewModel : VoiceBaseViewModel
{
    /// <summary>
    /// Raised on the UI thread after a first page has been placed, so the view can scroll its list
    /// back to the start.
    /// </summary>
    public event Action RequestScrollToTop;
    /// <summary>
    /// Whole catalogue as returned by RealsTimesHelp.GetSoundDataAsync. A null result is replaced
    /// by an empty list, so it is not null after LoadUIData. It is the source for Recommend paging
    /// and the list searched by SetChanageSele.
    /// </summary>
    private List<VoiceItem> TotalContentList = new List<VoiceItem>();
    /// <summary>
    /// Favourites, reread from RealsTimesHelp after favouring, after a selection, and on every
    /// Favorite page load.
    /// </summary>
    private List<VoiceItem> FaviourtyList = new List<VoiceItem>();
    /// <summary>
    /// User uploads, reread after delete or upload and then passed through
    /// BindMineVoiceItemCommands again.
    /// </summary>
    private List<VoiceItem> MineList = new List<VoiceItem>();

    /// <summary>
    /// Applied by SearcHelp.NewFilterText on every page load; set through OnSearchTextChanged,
    /// which also restarts paging.
    /// </summary>
    [ObservableProperty]
    private string _InputText = string.Empty;

    [ObservableProperty]
    private ObservableCollection<SortGroup> _soundCategoryMenus = new ObservableCollection<SortGroup>();

    [ObservableProperty]
    private ObservableCollection<SortGroup> _favoriteCategoryMenus = new ObservableCollection<SortGroup>();

    [ObservableProperty]
    private ObservableCollection<SortGroup> _MineCategoryMenus = new ObservableCollection<SortGroup>();

    /// <summary>
    /// The paged list the view binds to. A page-1 load replaces the instance as well as clearing
    /// it.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<VoiceItem> _itemMenus = new ObservableCollection<VoiceItem>();
    private ObservableCollection<VoiceItem> All_perviousList = new ObservableCollection<VoiceItem>();

    /// <summary>
    /// Changing it runs OnSelectedCategoryChanged, which reloads page 1 from the list of the new
    /// category.
    /// </summary>
    [ObservableProperty]
    private SoundItemCategory _selectedCategory = SoundItemCategory.Recommend;

    /// <summary>
    /// Catalogue group that filters the Recommend list. Changing it reloads page 1 unless
    /// IsFirstEnter is set.
    /// </summary>
    [ObservableProperty]
    private SortGroup _seleSortGroup;

    /// <summary>
    /// Grouping built from TotalContentList by RealsTimesHelp.GetSoundTotleList; its Sound groups
    /// become SoundCategoryMenus.
    /// </summary>
    private VoiceCategoryModel CategoryModel;


    public SoundLibraryViewModel(IEventAggregator eventAggregator, GlobalKeyboardHookService hookService, IAppConfigProvider appConfigProvider)
        : base(eventAggregator, hookService, appConfigProvider)
    {
        // Starting with IsNoPlayCurrentMusice true makes the first selection publish PlayNow
        // false, so restoring the recent item does not start playback. SelectItemAsync sets it
        // false after publishing.
        IsInitiative = false;
        IsNoPlayCurrentMusice = true;
        _selectItemHandler = SelectItemAsync;
        // Neither call is awaited. LoadUIData reloads page 1 itself once the catalogue and
        // categories are in, replacing whatever InitializeLoadData has shown by then.
        LoadUIData();
        InitializeLoadData();
        // Playback progress events are routed to UpdatePlayProgress for the lifetime of this view
        // model.
        _eventAggregator.RegisterSoundPlayProgress(UpdatePlayProgress);

    }
    /// <summary>
    /// Reads the recently used file on a worker thread and takes its first entry. If there is one,
    /// it reselects the catalogue item with the same Id through SetChanageSele.
    /// </summary>
    public async void ChangeItemToSele()
    {
        LastRecentlyItem = await Task.Run(() =>
        {
            List<VoiceItem> models = FavourtyHelp.GetRecentlyData(FavourtyHelp.SoundRecentlyUsedPath);

            if (models != null && models.Count() > 0)
            {
                return models.First();
            }
            else
                return null;
        });

        if (LastRecentlyItem != null)
        {
            SetChanageSele(TotalContentList, LastRecentlyItem);
        }

    }
    /// <summary>
    /// Sends a visit event on every load. Once the first page has already restored the recent item,
    /// later loads select it again with playback suppressed.
    /// </summary>
    [RelayCommand]
    private void WindowLoaded()
    {
        AnalysisReportHelper.SendPageEvent("SoundPage", "visit", "", "");
        if (HasSetLastRecentlySele)
        {
            IsNoPlayCurrentMusice = true;

            ChangeItemToSele();
        }

    }

    /// <summary>
    /// Starts the first page only when no load is running and more data is expected.
    /// </summary>
    private async void InitializeLoadData()
    {
        if (!IsLoadingMore && _hasMoreData)
        {
            await LoadNextPage();
        }
    }
    /// <summary>
    /// Fetches the catalogue, builds categories and side lists, then resets paging and starts page
    /// 1 without awaiting it. On an exception only IsLoading is cleared.
    /// </summary>
    public async void LoadUIData()
    {
        try
        {
            IsLoading = true;
            var soundTotalData = await RealsTimesHelp.GetSoundDataAsync();
            TotalContentList = soundTotalData ?? new List<VoiceItem>();
            await InitCategoriesAndOtherLists();

            _currentPage = 1;
            _hasMoreData = true;
            ItemMenus.Clear();
            LoadPageDataAsync(_currentPage);
        }
        catch (Exception ex)
        {
            IsLoading = false;
        }



    }
    /// <summary>
    /// The grouping and file reads run on worker threads; their results are assigned back on the
    /// calling context before the next step uses them.
    /// </summary>
    private async Task InitCategoriesAndOtherLists()
    {
        try
        {
            var (categoryModel, soundCategoryMenus) = await Task.Run(() =>
            {
                var categoryModel = RealsTimesHelp.GetSoundTotleList(TotalContentList);
                // With no Sound groups, FirstOrDefault yields null and this access throws. The
                // catch below then ends the method before any menus or lists are set.
                categoryModel.Sound.FirstOrDefault().IsSelected = true;
                var soundCategoryMenus = categoryModel.Sound.ToList();
                return (categoryModel, soundCategoryMenus);
            });

            CategoryModel = categoryModel;
            SoundCategoryMenus.Clear();
            RealsTimesHelp.AddRange(SoundCategoryMenus, soundCategoryMenus);
            SelectCategoryMenus = SoundCategoryMenus;
            // Setting SeleSortGroup runs OnSeleSortGroupChanged, which reloads page 1 unless
            // IsFirstEnter is set.
            SeleSortGroup = SelectCategoryMenus.FirstOrDefault();

            var (faviourtyList, mineList) = await Task.Run(() =>
            {
                var faviourtyList = RealsTimesHelp.GetSoundFaviourtyData();
                var mineList = RealsTimesHelp.GetSoundMineData();
                return (faviourtyList, mineList);
            });

            FaviourtyList = faviourtyList;
            MineList = mineList;

            // Cached so that the first page dispatch in LoadPageDataAsync can select the same item
            // by Id.
            LastRecentlyItem = await Task.Run(() =>
            {
                List<VoiceItem> models = FavourtyHelp.GetRecentlyData(FavourtyHelp.SoundRecentlyUsedPath);

                if (models != null && models.Count() > 0)
                {
                    return models.First();
                }
                else
                    return null;
            });
            // Clearing the flag lets the next page dispatch restore the recent selection once;
            // that dispatch sets it back to true.
            HasSetLastRecentlySele = false;
            IsFirstEnter = false;
            await Task.Run(() =>
            {
                BindMineVoiceItemCommands(TotalContentList);
                BindMineVoiceItemCommands(MineList);
            });
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Builds the source list for the current category, then takes one slice for the requested
    /// page. Favorite and Mine reread their data on every call and store the result in
    /// FaviourtyList or MineList. Every category's list passes through ChanageSeleItemObject with
    /// CurrentSeleItem before it is used.
    /// </summary>
    private async Task LoadPageDataAsync(int page)
    {
        List<VoiceItem> totalList = TotalContentList;
        switch (SelectedCategory)
        {
            case SoundItemCategory.Recommend:
                {
                    totalList = await SearcHelp.NewFillterCategrayID(TotalContentList, SeleSortGroup);
                    totalList = await SearcHelp.NewFilterText(totalList, InputText);
                    var changeItem = ChanageSeleItemObject(totalList, CurrentSeleItem);
                    totalList = changeItem;
                }

                break;
            case SoundItemCategory.Favorite:
                {
                    List<VoiceItem> faviourtyList = await Task.Run(() =>
                    {
                        return RealsTimesHelp.GetSoundFaviourtyData();
                    });
                    var changeItem = ChanageSeleItemObject(faviourtyList, CurrentSeleItem);
                    FaviourtyList = changeItem;
                }

                totalList = await SearcHelp.NewFilterText(FaviourtyList, InputText);

                break;
            case SoundItemCategory.Mine:
                {
                    List<VoiceItem> mineList = await Task.Run(() =>
                    {
                        return RealsTimesHelp.GetSoundMineData();
                    });

                    var changeItem = ChanageSeleItemObject(mineList, CurrentSeleItem);
                    MineList = changeItem;
                }

                totalList = await SearcHelp.NewFilterText(MineList, InputText);
                break;
        }

        // Page 1 clears both the results and the visible list before slicing, so a reload never
        // appends onto stale items.
        IsLoadingMore = true; int pageToLoad = page;
        if (pageToLoad == 1)
        {
            ResultItemList.Clear();
            ItemMenus.Clear();
        }
        try
        {
            // Zero-based start of the slice: for page 3 with a page size of 20, items 40 to 59 are
            // taken, or fewer at the end of the list.
            int startIndex = (pageToLoad - 1) * _pageSize;

            var pageData = totalList
    .Skip(startIndex)
    .Take(_pageSize)
    .ToList();

            // An empty slice marks the end of the list by clearing _hasMoreData, and _currentPage
            // is not advanced.
            if (pageData != null && pageData.Count > 0)
            {
                // ItemMenus is bound to the view, so the update is queued to the UI dispatcher;
                // the counters below also change only when it runs.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (pageToLoad == 1)
                    {
                        ItemMenus.Clear();
                        // A new instance raises a property change, so the view rebinds to the
                        // fresh first page.
                        ItemMenus = new ObservableCollection<VoiceItem>();
                        RealsTimesHelp.AddRange(ItemMenus, pageData);
                    }
                    else
                    {
                        RealsTimesHelp.AddRange(ItemMenus, pageData);
                    }
                    // Set from the page just added, only after a non-empty page, so the next call
                    // fetches the following slice even when two page-1 loads overlap.
                    _currentPage = pageToLoad + 1;
                    _hasMoreData = true;
                    IsLoadingMore = false;
                    // After a first page the layout is forced before RequestScrollToTop, so the
                    // scroll acts on the new items.
                    if (pageToLoad == 1)
                    {
                        var mainWindow = Application.Current.MainWindow;
                        var listBox = mainWindow?.FindName("listScrollView") as ItemsControl;
                        listBox?.UpdateLayout();
                        var scrollViewer = mainWindow?.FindName("listScrollView") as ScrollViewer;
                        scrollViewer?.UpdateLayout();
                        RequestScrollToTop?.Invoke();
                    }
                    // Runs once after HasSetLastRecentlySele was cleared, selecting the recent
                    // item if it is on this page.
                    if (!HasSetLastRecentlySele)
                    {
                        HasSetLastRecentlySele = true;
                        SetRecentlySele(ItemMenus, LastRecentlyItem);
                    }
                });
            }
            else
            {
                IsLoadingMore = true;
                _hasMoreData = false;
            }

        }
        catch (Exception ex)
        {
        }


    }
    /// <summary>
    /// Clears every selection flag and then selects the first item whose non-empty Id equals the
    /// recent item's Id. SelectItemAsync is started without waiting. If IsCanHandle is false, that
    /// call only re-arms the flag and selects nothing.
    /// </summary>
    public void SetRecentlySele(ObservableCollection<VoiceItem> ItemMenus, VoiceItem Recently)
    {

        foreach (var menu in ItemMenus)
        {
            menu.IsSelected = false;
        }

        if (Recently != null && !string.IsNullOrEmpty(Recently.Id))
        {
            var seles = ItemMenus.FirstOrDefault(item => !string.IsNullOrEmpty(item.Id) && item.Id == Recently.Id);
            if (seles != null)
            {
                IsInitiative = false;
                seles.IsSelected = true;
                SelectItemAsync(seles);

            }

        }

    }
    /// <summary>
    /// Same matching as SetRecentlySele, but over the whole catalogue, so it works when the recent
    /// item is not on a loaded page.
    /// </summary>
    public void SetChanageSele(List<VoiceItem> TotalVoice, VoiceItem Recently)
    {

        foreach (var menu in TotalVoice)
        {
            menu.IsSelected = false;
        }

        if (Recently != null && !string.IsNullOrEmpty(Recently.Id))
        {
            var seles = TotalVoice.FirstOrDefault(item => !string.IsNullOrEmpty(item.Id) && item.Id == Recently.Id);
            if (seles != null)
            {
                IsInitiative = false;
                seles.IsSelected = true;
                SelectItemAsync(seles);

            }

        }

    }

    /// <summary>
    /// Restarts paging from page 1 with the new filter text; the page load itself is not awaited.
    /// </summary>
    public void OnSearchTextChanged(string text)
    {
        InputText = text;
        _currentPage = 1;
        IsLoadingMore = false;
        _hasMoreData = true;
        ItemMenus.Clear();
        LoadPageDataAsync(_currentPage);


    }
    /// <summary>
    /// Returns a new collection over the whole unfiltered, unpaged list of the current category. It
    /// holds the same VoiceItem objects, so changes to an item are seen in both.
    /// </summary>
    public ObservableCollection<VoiceItem> GetCurrentItemData()
    {
        ObservableCollection<VoiceItem> currentItemData = new ObservableCollection<VoiceItem>();
        if (SelectedCategory == SoundItemCategory.Recommend)
        {
            currentItemData = new ObservableCollection<VoiceItem>(TotalContentList.ToList());
        }
        else if (SelectedCategory == SoundItemCategory.Favorite)
        {
            currentItemData = new ObservableCollection<VoiceItem>(FaviourtyList.ToList());
        }
        else
        {
            currentItemData = new ObservableCollection<VoiceItem>(MineList.ToList());
        }

        return currentItemData;

    }
    /// <summary>
    /// Toggles and stores the favourite flag, then rereads the favourites. In the Favorite category
    /// the visible list is replaced by all favourites without paging, and the catalogue's IsFavour
    /// flags are resynced by Id. Clearing IsCanHandle makes the next SelectItemAsync call only
    /// re-arm the flag.
    /// </summary>
    [RelayCommand]
    private void faviourItem(VoiceItem selectedItem)
    {
        selectedItem.IsFavour = !selectedItem.IsFavour;
        FavourtyHelp.SetSoundFavourty(selectedItem, FavourtyHelp.SoundLocalDownloadPath);
        FaviourtyList = RealsTimesHelp.GetSoundFaviourtyData();
        if (SelectedCategory == SoundItemCategory.Favorite)
        {
            ItemMenus.Clear();
            var changeItem = ChanageSeleItemObject(FaviourtyList, CurrentSeleItem);

            ItemMenus = new ObservableCollection<VoiceItem>(FaviourtyList);
            foreach (var item in TotalContentList)
            {
                item.IsFavour = FaviourtyList.Any(c => c.Id == item.Id);
            }
        }
        AnalysisReportHelper.SendPageEvent("SoundPage", "favious", selectedItem.IsFavour ? "1" : "0", selectedItem.Id);
        IsCanHandle = false;

    }
    /// <summary>
    /// Downloads the item's file on a worker thread and reports each progress update to the item on
    /// the UI dispatcher. The call is not awaited, so exceptions inside the task do not reach the
    /// catch below.
    /// </summary>
    [RelayCommand]
    private async void SoundDownItemAsync(VoiceItem selectedItem)
    {
        IsCanHandle = false;
        AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_begin, selectedItem.Id);
        try
        {
            Task.Run(async () =>
            {
                // The remote key is the SoundEffect folder plus the item's FileName, e.g. a
                // FileName of rain.mp3 gives SoundEffect/rain.mp3.
                string ossKey = "SoundEffect/" + selectedItem.FileName;
                var progressHandler = new VoiceOssHelp.DownloadProgressHandler((key, downloaded, total, isFail) =>
                {
                    // A non-positive total would divide by zero, so it is reported as a failed
                    // download and the update is dropped.
                    if (total <= 0)
                    {
                        AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_fail, selectedItem.Id);
                        return;
                    }
                    // Percentage of bytes received: 512 of 2048 gives 25.
                    double progress = (double)downloaded / total * 100;

                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        selectedItem.DownloadProgress = progress;
                        selectedItem.ShowProgress = progress;
                        if (progress >= 100)
                        {

                            // At completion VideoPath is set to the local file PathUtils.IsNeedToDown
                            // finds for FileName, as a selection does.
                            string VideoPath = PathUtils.IsNeedToDown(selectedItem.FileName);
                            selectedItem.VideoPath = VideoPath;
                            AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_succ, selectedItem.Id);
                        }
                    });
                });
                VoiceOssHelp.DownloadFileWithProgressAsync(ossKey, progressHandler);
            });
        }
        catch (Exception ex)
        {
        }


    }



    /// <summary>
    /// Only acts in the Mine category: it deletes the entry from the uploads file, rereads and
    /// rebinds the list, and shows it whole without paging.
    /// </summary>
    [RelayCommand]
    private void deletItem(VoiceItem voiceItem)
    {
        if (SelectedCategory == SoundItemCategory.Mine)
        {
            IsCanHandle = false;
            FavourtyHelp.DeletVoiceItem(voiceItem, FavourtyHelp.SoundMineUsedPath);
            MineList = RealsTimesHelp.GetSoundMineData();
            BindMineVoiceItemCommands(MineList);
            if (SelectedCategory == SoundItemCategory.Mine)
            {
                ItemMenus.Clear();
                RealsTimesHelp.AddRange(ItemMenus, MineList);
            }

        }
    }

    /// <summary>
    /// Opens the upload dialog modally over the main window. If the dialog reports a chosen item,
    /// the uploads are reread, rebound and shown whole.
    /// </summary>
    [RelayCommand]
    private void SoundUpLoad()
    {
        if (SelectedCategory == SoundItemCategory.Mine)
        {
            var upMusicView = new UpMusicView();
            upMusicView.Owner = Application.Current.MainWindow;
            upMusicView.ShowDialog();
            if (upMusicView.SeleVoiceItem != null)
            {
                if (SelectedCategory == SoundItemCategory.Mine)
                {
                    MineList = RealsTimesHelp.GetSoundMineData();
                    BindMineVoiceItemCommands(MineList);
                    ItemMenus.Clear();
                    RealsTimesHelp.AddRange(ItemMenus, MineList);

                }
            }


        }
    }

    /// <summary>
    /// Gated by IsCanHandle: when it is false, this call only sets it back to true and returns. An
    /// empty result from PathUtils.IsNeedToDown sends the item through a download first; otherwise
    /// the local file is used at once. Both paths then publish the change, record the item as
    /// recent and refresh favourites.
    /// </summary>
    [RelayCommand]
    public async Task SelectItemAsync(VoiceItem selectedItem)
    {
        if (!IsCanHandle)
        {
            IsCanHandle = true;
            return;
        }

        if (selectedItem == null) return;

        string videoPath = PathUtils.IsNeedToDown(selectedItem.FileName);
        AnalysisReportHelper.SendVoiceSelectEvent("Voice_Select", selectedItem.VoiceType.ToString(), selectedItem.Id, ConsTrans.event_state_begin);
        if (string.IsNullOrEmpty(videoPath))
        {
            AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_begin, selectedItem.Id);
            // Shows a small nonzero progress straight away, so the item looks active before the
            // first real update arrives.
            selectedItem.DownloadProgress = 0.2;
            try
            {
                Task.Run(async () =>
                {
                    string ossKey = "SoundEffect/" + selectedItem.FileName;
                    var progressHandler = new VoiceOssHelp.DownloadProgressHandler((key, downloaded, total, isFail) =>
                    {

                        if (total <= 0)
                        {
                            AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_fail, selectedItem.Id);
                            return;
                        }
                        if (isFail)
                        {
                            AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_fail, selectedItem.Id);
                            return;
                        }
                        double progress = (double)downloaded / total * 100;

                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Updates below 0.2 percent are skipped, so the initial marker is not
                            // overwritten by a smaller value.
                            if (progress >= 0.2)
                            {
                                selectedItem.DownloadProgress = progress;
                                selectedItem.ShowProgress = progress;
                            }
                            if (progress >= 100)
                            {
                                AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, selectedItem.VoiceType.ToString(), ConsTrans.event_state_succ, selectedItem.Id);
                                // Only the downloaded item stays selected in the visible list.
                                foreach (var menu in ItemMenus)
                                {
                                    menu.IsSelected = menu == selectedItem;
                                }
                                string VideoPath = PathUtils.IsNeedToDown(selectedItem.FileName);
                                selectedItem.VideoPath = VideoPath;
                                string extension = System.IO.Path.GetExtension(VideoPath.ToLower());
                                selectedItem.FileName = selectedItem.RealFileName + extension;
                                selectedItem.ShowProgress = progress;
                                ChanageSeleItem(ItemMenus, selectedItem);
                                SoundEffectChangeArgs soundEffectChangeArgs = new SoundEffectChangeArgs()
                                {
                                    Item = selectedItem,
                                    PlayNow = !IsNoPlayCurrentMusice
                                };
                                _eventAggregator.UpdateSoundEffectChange(soundEffectChangeArgs);
                                IsNoPlayCurrentMusice = false;
                                FavourtyHelp.SetSoundRecently(selectedItem, FavourtyHelp.SoundRecentlyUsedPath);
                                FaviourtyList = RealsTimesHelp.GetSoundFaviourtyData();
                                CurrentSeleItem = selectedItem;
                                if (SelectedCategory == SoundItemCategory.Favorite)
                                {
                                    ItemMenus.Clear();
                                    var changeItem = ChanageSeleItemObject(FaviourtyList, CurrentSeleItem);
                                    RealsTimesHelp.AddRange(ItemMenus, changeItem);
                                }
                                AnalysisReportHelper.SendVoiceSelectEvent("Voice_Select", selectedItem.VoiceType.ToString(), selectedItem.Id, ConsTrans.event_state_succ);
                            }


                        });
                    });
                    // Not awaited; the completion steps run from the progress callback when it
                    // reports 100 percent.
                    VoiceOssHelp.DownloadFileWithProgressAsync(ossKey, progressHandler);
                });
            }
            catch (Exception ex)
            {

            }

        }
        else
        {
            selectedItem.VideoPath = videoPath;
            // FileName becomes RealFileName plus the lowercased extension of the local file: a
            // RealFileName of rain with a local file ending Rain.WAV gives rain.wav.
            string extension = Path.GetExtension(videoPath.ToLower());
            selectedItem.FileName = selectedItem.RealFileName + extension;
            ChanageSeleItem(ItemMenus, selectedItem);
            SoundEffectChangeArgs soundEffectChangeArgs = new SoundEffectChangeArgs()
            {
                Item = selectedItem,
                PlayNow = !IsNoPlayCurrentMusice
            };
            _eventAggregator.UpdateSoundEffectChange(soundEffectChangeArgs);
            IsNoPlayCurrentMusice = false;
            FavourtyHelp.SetSoundRecently(selectedItem, FavourtyHelp.SoundRecentlyUsedPath);
            FaviourtyList = RealsTimesHelp.GetSoundFaviourtyData();
            CurrentSeleItem = selectedItem;
            // In the Favorite category the visible list is rebuilt from the reread favourites so
            // that it matches them.
            if (SelectedCategory == SoundItemCategory.Favorite)
            {
                ItemMenus.Clear();
                var changeItem = ChanageSeleItemObject(FaviourtyList, CurrentSeleItem);
                RealsTimesHelp.AddRange(ItemMenus, changeItem);
            }
            AnalysisReportHelper.SendVoiceSelectEvent("Voice_Select", selectedItem.VoiceType.ToString(), selectedItem.Id, ConsTrans.event_state_succ);
        }






    }
    /// <summary>
    /// Finds the visible item matching the playing one and sets its progress on the UI dispatcher.
    /// Items that are not on a loaded page are ignored.
    /// </summary>
    private void UpdatePlayProgress(SoundEffectPlayItem soundEffectPlayItem)
    {
        VoiceItem currentItem = FindCurrentItem(ItemMenus, soundEffectPlayItem.Item);

        if (currentItem != null)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                currentItem.PlayingProgress = soundEffectPlayItem.Progress;
            });
        }
    }
    /// <summary>
    /// Skips when a load is already running, waits briefly, then runs the page load on the UI
    /// dispatcher and waits for it. The finally clears IsLoadingMore after the page has been added,
    /// so a second scroll cannot load the same page again.
    /// </summary>
    public async Task LoadNextPage()
    {
        if (IsLoadingMore) return;

        IsLoadingMore = true;

        try
        {
            await Task.Delay(100);

            await Task.Run(() =>
            {
                return Application.Current.Dispatcher.Invoke(() =>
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

    /// <summary>
    /// Generated hook for SelectedCategory: it empties the visible list and restarts paging from
    /// page 1.
    /// </summary>
    partial void OnSelectedCategoryChanged(SoundItemCategory value)
    {
        try
        {
            if (ItemMenus.Count != 0)
            {
                ItemMenus.Clear();
            }
            _currentPage = 1;
            IsLoadingMore = false;
            _hasMoreData = true;
            LoadPageDataAsync(_currentPage);
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Skipped while IsFirstEnter is set, so the group chosen during initialisation does not
    /// trigger an extra reload.
    /// </summary>
    partial void OnSeleSortGroupChanged(SortGroup value)
    {
        if (!IsFirstEnter)
        {
            _currentPage = 1;
            IsLoadingMore = false;
            _hasMoreData = true;
            ItemMenus.Clear();
            LoadPageDataAsync(_currentPage);
        }
    }
}
