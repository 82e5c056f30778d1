/*
 * Shows a guide step's picture at full size; LoadImage takes its pack URI, a click closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VoiceChanger.Shell.ViewModels.Dialog;

namespace VoiceChanger.Shell.Views.Dialog
{
    public partial class ImageBrowerControl : Window
    {
        public ImageBrowerControl()
        {
            InitializeComponent();
            DataContext = new ImageBrowerControlViewModel { CloseAction = Close };
        }

        public void LoadImage(string imageSource)
        {
            image.Source = new BitmapImage(new Uri(imageSource));
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((ImageBrowerControlViewModel)DataContext).CloseAction();
        }
    }
}
