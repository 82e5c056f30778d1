/*
 * Window for editing one of the user's Workshop items; its Close button (IsCancel) ends the dialog.
 */
using System.Windows;

namespace VoiceChanger.Shell.Views.Dialog
{
    public partial class EditWorkshopItemWindow : Window
    {
        public EditWorkshopItemWindow()
        {
            InitializeComponent();
        }
    }
}
