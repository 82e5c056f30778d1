/*
 * Observable view model for the workshop item editor, whose only member is an empty constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class EditWorkshopItemWindowViewModel : ObservableObject
    {
        public EditWorkshopItemWindowViewModel()
        { 

        }
    }
}
