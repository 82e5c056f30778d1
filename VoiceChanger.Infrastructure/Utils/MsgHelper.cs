/*
 * Short messages to the user: a small borderless tip that shows the text for a few seconds and
 * then closes itself. With isGlobal the tip stands on its own at the top of the screen, otherwise
 * it is centred over the main window. A new message replaces the one shown; while HideTips is set
 * no message is shown.
 * Calls from any thread are passed to the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace VoiceChanger.Infrastructure.Utils
{
    public static class MsgHelper
    {
        private static Window _tip;

        public static void ShowInfo(string message, bool isGlobal = false) => Show(message, Brushes.DimGray, isGlobal);

        public static void ShowError(string message, bool isGlobal = false) => Show(message, Brushes.IndianRed, isGlobal);

        public static bool HideTips { get; set; }

        private static void Show(string message, Brush background, bool isGlobal) => Application.Current?.Dispatcher.Invoke(() =>
        {
            if (HideTips) return;
            _tip?.Close();
            var owner = Application.Current.MainWindow;
            var tip = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                Topmost = true,
                ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new Border
                {
                    Background = background,
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(16, 10, 16, 10),
                    Child = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
                },
            };
            if (!isGlobal && owner != null && owner.IsVisible)
            {
                tip.Owner = owner;
                tip.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                tip.Loaded += (s, e) =>
                {
                    tip.Left = (SystemParameters.WorkArea.Width - tip.ActualWidth) / 2;
                    tip.Top = SystemParameters.WorkArea.Top + 60;
                };
            }
            _tip = tip;
            tip.Show();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                tip.Close();
                if (_tip == tip) _tip = null;
            };
            timer.Start();
        });
    }
}
