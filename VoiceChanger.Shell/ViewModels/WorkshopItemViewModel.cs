/*
 * Presents a Steam Workshop voice pack as a VoiceItem so it can sit beside other voices, with a
 * command that subscribes or unsubscribes. The constructor copies the pack's title, cover and
 * download state, then starts a background reload. Each toggle also reloads, which replaces
 * WorkshopData and refreshes the title, cover and author. A successful subscribe starts a download
 * without awaiting it and feeds progress into DownloadProgress.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class WorkshopItemViewModel : VoiceItem
    {
        private readonly ISteamWorkshopService _workshopService;
        public WorkshopVoicePack WorkshopData { get; private set; }

        [ObservableProperty]
        private bool _isLoadingDetails;

        /// <summary>
        /// This is computed from WorkshopData, so it must be raised by hand after WorkshopData
        /// changes, as LoadDetailsAsync and the toggle do.
        /// </summary>
        public string SubscriptionButtonText => WorkshopData.IsSubscribed ? "取消订阅" : "订阅";

        [RelayCommand]
        private async Task ToggleSubscriptionAsync()

        {

            bool success;

            if (WorkshopData.IsSubscribed)

            {

                success = await _workshopService.UnsubscribeItemAsync(WorkshopData.Id);

            }

            else

            {

                success = await _workshopService.SubscribeItemAsync(WorkshopData.Id);

                if (success)
                {
                    IsDownloading = true;
                    // p is treated as a fraction: 0.42 shows as 42, and any p of 1 or more reaches
                    // 100 and clears IsDownloading.
                    var progressCallback = new System.Action<float>(p =>
                    {
                        DownloadProgress = p * 100;
                        if (DownloadProgress >= 100) IsDownloading = false;
                    });

                    // 直接调用下载
                    _ = _workshopService.DownloadAsync(WorkshopData.Id, progressCallback, 60);
                }
                else if (!success)
                {
                    IsDownloading = false;
                }
            }



            // A successful call changes the subscription at once, so the button is right even
            // when the reload below brings nothing.
            if (success) WorkshopData.IsSubscribed = !WorkshopData.IsSubscribed;

            // 操作完成后，重新从服务加载最新状态
            await LoadDetailsAsync();

            OnPropertyChanged(nameof(SubscriptionButtonText));

        }



        public WorkshopItemViewModel(WorkshopVoicePack workshopItem, ISteamWorkshopService workshopService)

        {

            _workshopService = workshopService;

            WorkshopData = workshopItem;



            // 映射基础属性

            Id = $"STEAM_{workshopItem.Id}";

            Title = workshopItem.Title;

            Cover = workshopItem.PreviewImageUrl;
            IsDownloading = workshopItem.IsDownloading;
            // Uses the same fraction-to-percent scaling as the progress callback.
            DownloadProgress = workshopItem.DownloadProgress * 100;

            Risk = "0";

            VoiceType = VoiceType.Workshop;

            IsFavour = false;

            IsSelected = false;

            // 【关键】构造后立即异步加载详情
            _ = LoadDetailsAsync();
        }
        public async Task LoadDetailsAsync()
        {
            IsLoadingDetails = true;
            try
            {
                // 从 Steam 服务再次拉取最新状态
                var fullDetails = await _workshopService.GetItemStateAsync(WorkshopData.Id);
                // A null result leaves WorkshopData and the shown fields unchanged.
                if (fullDetails != null)
                {
                    // 更新内部数据源
                    WorkshopData = fullDetails;
                    OnPropertyChanged(nameof(SubscriptionButtonText));

                    // 更新界面绑定的属性
                    Cover = fullDetails.PreviewImageUrl;

                    Title = fullDetails.Title;

                    this.AuthorName = fullDetails.AuthorName;
                }
            }
            catch (System.Exception)
            {
                // 忽略错误
            }
            finally
            {
                // Runs even when the fetch throws, so the loading flag never stays set.
                IsLoadingDetails = false;
            }
        }
    }
 
}
