/*
 * Lists the user's workshop items as WorkshopItemViewModel wrappers and opens modal windows to
 * upload a new item or edit one. The constructor starts LoadWorkshopItemsAsync without awaiting
 * it, so the list fills in after construction while IsLoadingMore is true. The one service
 * instance is shared with every item and with the upload dialog.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Shell.ViewModels.Dialog;
using VoiceChanger.Shell.Views.Dialog;
using System.Threading.Tasks;
using Steamworks.Ugc;
using System;
using System.Collections.Generic;
using System.Linq;
using Torlavex.Common;
using CommunityToolkit.Mvvm.ComponentModel;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class MySteamWorkshopViewModel : ObservableObject
    {
        private readonly ISteamWorkshopService _steamWorkshopService;

        [ObservableProperty]
        private bool isLoadingMore;

        [ObservableProperty]
        private ObservableCollection<WorkshopItemViewModel> steamVoiceItems = new();

        public MySteamWorkshopViewModel(ISteamWorkshopService steamWorkshopService)
        {
            _steamWorkshopService = steamWorkshopService;
            LoadWorkshopItemsAsync();
        }

        [RelayCommand]
        private void UploadToWorkshop()
        {
            var uploadWorkshopViewModel = new UploadWorkshopViewModel(_steamWorkshopService);
            var uploadWorkshopWindow = new UploadWorkshopWindow
            {
                DataContext = uploadWorkshopViewModel,
            };

            // ShowDialog blocks until the upload window closes.
            uploadWorkshopWindow.ShowDialog();
        }

        [RelayCommand]
        private void EditWorkshopItem(WorkshopItemViewModel item)
        {
            var vm = new EditWorkshopItemWindowViewModel();
            var winodow = new EditWorkshopItemWindow
            {
                DataContext = vm
            };
            winodow.ShowDialog();
        }

        /// <summary>
        /// Clears the list before querying so a reload never mixes old and new entries; if the
        /// query throws, the exception is caught, the list stays empty, and finally always resets
        /// IsLoadingMore.
        /// </summary>
        private async Task LoadWorkshopItemsAsync()
        {
            IsLoadingMore = true;
            SteamVoiceItems.Clear();

            try
            {
                var queryResult = await _steamWorkshopService.QueryItemsAsync(1u, null);

                // A null result, or one with no items, adds nothing.
                if (queryResult != null && queryResult.Items.Any())
                {
                    var workshopViewModels = queryResult.Items.Select(item => new WorkshopItemViewModel(item, _steamWorkshopService)).ToList();
                    SteamVoiceItems.AddRange(workshopViewModels);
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
    }
}
