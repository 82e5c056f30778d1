/*
 * Runs the main window's chrome: dragging, minimize, maximize, and a close button. Depending on
 * the publish platform, the close button may first open a retention window; otherwise it hides the
 * window to the floating widget instead of exiting. A native message hook lets a WM_SHOWME message
 * bring the home view back, window state changes toggle the floating widget, and the process only
 * ends through CloseTool. When constructed with the event aggregator, the window is also shrunk to
 * fit work areas below 1440×900.
 */
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VoiceChanger.Core.Events;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.ViewModels;
using VoiceChanger.Common.Help;
using System;
using VoiceChanger.Core.Configurations;
using System.Threading.Tasks;
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.Models;
using Torlavex.Models.App;
using VoiceChanger.Pay;
using Torlavex.AppBase.Account;
using VoiceChanger.Pay.View;
using VoiceChanger.Pay.ViewModel;
using System.Windows.Interop;

namespace VoiceChanger.Shell.Views
{
    /// <summary>
    /// Interaction logic for NewMainView.xaml
    /// </summary>
    public partial class NewMainView : Window
    {
        private readonly IEventAggregator _eventAggregator;
        private string currentSearchText = string.Empty;
        private int ClickCount = 0;
        private int ClickCount_plat = 0;
        /// <summary>
        /// Only this constructor adjusts for small screens; the parameterless one wires events
        /// alone.
        /// </summary>
        public NewMainView(IEventAggregator eventAggregator)
        {
            this.InitializeComponent();
            _eventAggregator = eventAggregator;
            this.InitializeEvent();
            AdjustWindowSizeForSmallScreen();
        }
        public NewMainView()
        {
            this.InitializeComponent();
            this.InitializeEvent();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // 获取窗口句柄源，绑定消息钩子
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// 处理窗口消息（收到SW_SHOWME时显示窗口）
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 收到显示指令，还原窗口（解决最小化到托盘后无法显示的问题）
            if (msg == NativeMethods.WM_SHOWME)
            {
                // Dispatcher.Invoke runs ShowHomeView on the UI thread and blocks until it
                // finishes; nothing happens if the application object is not an App.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    App? app = System.Windows.Application.Current as App;
                    app?.ShowHomeView(); // 调用App中的ShowHomeView方法显示窗口
                });
                handled = true;
            }
            // Other messages leave handled false, so their normal processing continues; the return
            // value only matters when handled is true.
            return IntPtr.Zero;
        }

        //拖拽窗口
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void InitializeEvent()
        {
            // This handler keeps the floating widget in step with every state change, including
            // the ones made by the buttons below.
            this.StateChanged += NewMainView_StateChanged;
            this.btnMin.Click += delegate
            {
                // Minimizing also raises StateChanged, whose handler shows the floating widget
                // too.
                this.WindowState = WindowState.Minimized;
                AppSettings.Instance.Save();
                UserAccountHelper.ShowFloatWindow();
            };

            this.btnMax.Click += delegate
            {
                this.WindowState = ((WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized);
            };

            this.btnClose.Click += delegate
            {
                // The retention window is tried only on platforms other than 官网, 五周年活动 and
                // October_Event. A true result from OpenCustomGoodsWindow cancels the close and
                // leaves the window as it is.
                if (AppManager.Current.AppInfo.Platform != PublishPlatform.官网
                    && AppManager.Current.AppInfo.Platform != PublishPlatform.五周年活动
                    && AppManager.Current.AppInfo.Platform != PublishPlatform.October_Event)
                {
                    if (AppManager.Current.Payment.OpenCustomGoodsWindow<CloseRetentionView, CloseRetentionViewModel>(this, new GoodsWindowSettings
                    {
                        PageSource = "关闭主窗口",
                        IsMaskOverlayVisibleOnOwnerWindow = true
                    }))
                    {
                        return;
                    }
                }
                // This button never closes the window: it is minimized and hidden, settings are
                // saved and the floating widget is shown, so the app keeps running until
                // CloseTool.
                this.WindowState = WindowState.Minimized;
                this.Hide();
                AppSettings.Instance.Save();
                UserAccountHelper.ShowFloatWindow();
            };
        }

        private void NewMainView_StateChanged(object? sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                UserAccountHelper.ShowFloatWindow();
            }
            else if (this.WindowState == WindowState.Normal)
            {
                // Normal and maximized states hide the widget the same way.
                UserAccountHelper.HideFloatWindow(false);
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                UserAccountHelper.HideFloatWindow(false);
            }
        }

        public void CloseTool()
        {
            this.CloseApp();
        }

        private async void CloseApp()
        {
            // Awaiting the delay returns control to CloseTool's caller first; the rest runs about
            // 50 ms later on the UI thread.
            await Task.Delay(50);
            this.Close();
            Environment.Exit(0);
            Application.Current.Shutdown();
        }

        private void titleName_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The counter never resets, so from the seventh click on the title onward comboxName
            // stays visible for the life of this window.
            this.ClickCount_plat++;
            if (this.ClickCount_plat >= 7)
            {
                this.comboxName.Visibility = Visibility.Visible;
            }
        }

        public void ShowDeviceToast()
        {
            // Does nothing unless the DataContext is a NewMainViewModel.
            if (DataContext is NewMainViewModel viewModel)
            {
                viewModel.ShowChoseDeviceToastAsync();
            }
        }
        private void AdjustWindowSizeForSmallScreen()
        {
            // 获取当前屏幕的工作区尺寸 (排除任务栏的可用区域)
            double screenWidth = SystemParameters.WorkArea.Width;
            // Example: a 1366×728 work area leaves 1326×688 after padding. The ratios 0.921 and
            // 0.764 give scale 0.764, so the window becomes about 1100.8×688, placed at Left 132.6
            // and Top 20.
            double screenHeight = SystemParameters.WorkArea.Height;

            // 如果屏幕尺寸小于设计尺寸1440x900
            if (screenWidth < 1440 || screenHeight < 900)
            {
                // 定义需要留白的边距（左右各20，共40px）
                int padding = 40;

                // 计算基于屏幕尺寸的可用空间
                double availableWidth = screenWidth - padding;
                double availableHeight = screenHeight - padding;

                // 计算宽高比（必须保持原始设计比例）
                double widthRatio = availableWidth / 1440;
                // When either side is short of the design size, subtracting the padding pushes at
                // least one ratio below 1, so the scale < 1 branch runs.
                double heightRatio = availableHeight / 900;

                // 取较小的比例确保内容完整显示
                double scale = Math.Min(widthRatio, heightRatio);

                // 限制最大缩放比例为1（不放大超过原始尺寸）
                scale = Math.Min(scale, 1.0);

                // 只有当需要缩小时才进行调整
                if (scale < 1.0)
                {
                    // 应用实际缩放尺寸 (确保乘积后再设置，避免先设置尺寸再缩放的误解)
                    Width = 1440 * scale;
                    Height = 900 * scale;

                    // 居中显示
                    Left = SystemParameters.WorkArea.Left + (screenWidth - Width) / 2;
                    // Centering is measured from the work area's origin, which is not 0 when the
                    // taskbar sits at the top or left.
                    Top = SystemParameters.WorkArea.Top + (screenHeight - Height) / 2;
                }
            }
        }
    }
}
