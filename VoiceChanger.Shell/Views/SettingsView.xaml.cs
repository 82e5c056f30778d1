/*
 * Code-behind for the settings screen. Five left clicks on grid1, each within 1.5 seconds of the
 * one before, reveal the hidden debug zone. Releasing either volume slider asks the view model to
 * play its volume-setting sound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Views
{
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Number of clicks needed to reveal the debug zone; the counter goes back to zero once it
        /// is reached.
        /// </summary>
        private const int ClickThreshold = 5;
        private int _clickCount = 0;
        private DateTime _lastClickTime = DateTime.MinValue;
        private readonly TimeSpan MaxInterval = TimeSpan.FromSeconds(1.5); // 点击超时

        public SettingsView()
        {
            InitializeComponent();
        }
        
        
        private void grid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var now = DateTime.Now;

            // 超时则重置计数器
            if (now - _lastClickTime > MaxInterval)
                _clickCount = 0;

            // The gap is measured from the previous click, not the first one, so a slow click
            // restarts the count at 1; e.g. clicks one second apart reveal the zone on the fifth
            // click.
            _clickCount++;
            _lastClickTime = now;

            if (_clickCount >= ClickThreshold)
            {
                _clickCount = 0;
                // 显示调试区域
                zoneDebug.Visibility = Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Plays the volume-setting sound when the left button is released over the input slider;
        /// the output slider handler below does the same.
        /// </summary>
        private void inputSleider_PreviewMouseLeftButtonUp(object sender,MouseButtonEventArgs e)
        {
            if(this.DataContext is SettingsViewModel settingsViewModel)
            {
                settingsViewModel.PlayControlMusic(ControlMusicType.SetVolumType);
            }
        }
        private void outPutSlider_PreviewMouseLeftButtonUp(object sender,MouseButtonEventArgs e)
        {
            if(this.DataContext is SettingsViewModel settingsViewModel)
            {
                settingsViewModel.PlayControlMusic(ControlMusicType.SetVolumType);
            }
        }
    }
}
