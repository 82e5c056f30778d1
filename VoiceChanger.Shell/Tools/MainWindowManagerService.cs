/*
 * Creates one NewMainView when first needed, makes it the application's main window, and brings it
 * to the front. All of this runs on the UI thread through Dispatcher.Invoke, so callers on any
 * thread can use it. ShowMainWindow shows and activates the window at once, or with false only
 * shows it. OpenMainWindow hides a visible window, shows it again, and leaves activation until load
 * or idle time. Both share the static _mainWindow, so whichever runs first creates it.
 */
using VoiceChanger.Shell.Views;
using System.Windows;
using System.Windows.Threading;
using VoiceChanger.Core;

namespace VoiceChanger.Shell.Tools
{
    public class MainWindowManagerService
    {
        static bool _isActived = true;
        static NewMainView _mainWindow = null;

        public static void ShowMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_mainWindow == null)
                {
                    _mainWindow = new NewMainView();
                    Application.Current.MainWindow = _mainWindow;
                }

                if (_mainWindow.WindowState == WindowState.Minimized)
                    _mainWindow.WindowState = WindowState.Normal;
                _mainWindow.ShowActivated = _isActived;
                _mainWindow.Show();
                if (_isActived)
                    ActivateWindow(_mainWindow);
            });
        }

        public static void OpenMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_mainWindow == null)
                {
                    _mainWindow = new NewMainView();
                    Application.Current.MainWindow = _mainWindow;
                    // The first open waits for Loaded before activating. Once the window is
                    // loaded, OpenActivateWindow below does the activating instead, so each path
                    // activates only once.
                    _mainWindow.Loaded += (s, e) =>
                    {
                        ActivateWindow(_mainWindow);
                    };
                }

                //这里是为了解决放在后台的时候不变色 所以先隐藏 在显示。
                if (_mainWindow.IsVisible)
                    _mainWindow.Hide();
                _mainWindow.Show();

                if (_mainWindow.IsLoaded)
                    OpenActivateWindow(_mainWindow);
            });
        }

        public static void ShowMainWindow(bool IsActived)
        {
            _isActived = IsActived;
            ShowMainWindow();
            _isActived = true;
        }
        static void ActivateWindow(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            // Setting Topmost on and then off lifts the window above other windows without leaving
            // it pinned on top.
            window.Activate();
            window.Topmost = true; // important
            window.Topmost = false; // important
            window.Focus();         // important
        }

        static void OpenActivateWindow(Window window)
        {
            // Runs at ApplicationIdle priority, after higher-priority work such as the layout and
            // rendering queued by Show.
            window.Dispatcher.Invoke(() =>
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                if (!window.IsVisible)
                {
                    window.Show();
                }
                window.Topmost = true; // important
                window.Activate();
                window.Topmost = false; // important
                window.Focus();         // important
            }, DispatcherPriority.ApplicationIdle);
        }
    }
}
