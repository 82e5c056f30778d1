/*
 * QR-code payment control. Once it is loaded with a PayCodeViewModel as its DataContext, it builds
 * an "order expired" overlay whose click asks the view model to refresh the code, and it prepares
 * a loading spinner. Each builder skips its work if its popup field is already set. Unloading on
 * the XTalkV2 platform closes and clears the overlay popup. Construction also starts creating a
 * WebView2 environment in a per-user data folder, and any failure there is ignored.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using HandyControl.Controls;
using Microsoft.Web.WebView2.Core;
using Torlavex.Analysis.Models;
using Torlavex.AppBase;
using VoiceChanger.Common.Help;
using VoiceChanger.Pay.ViewModel;

namespace VoiceChanger.Pay.View.CodeView
{
    /// <summary>
    /// PayCodeView.xaml 的交互逻辑
    /// </summary>
    public partial class PayCodeView : UserControl
    {
        public PayCodeView()
        {

            InitializeComponent();

            // Loaded can fire each time the control enters the visual tree, which is why the
            // builders it calls check their fields first.
            this.Loaded += CodeView_Loaded;
            this.Unloaded += CodeView_Unloaded;

            // This is async void, so the constructor continues without waiting, and exceptions are
            // caught inside the method.
            HideWebViewScrollBarButKeepScrollAsync();
        }

        /// <summary>
        /// 隐藏 Webview 自带的滚动条但保留滚动功能
        /// </summary>
        public async void HideWebViewScrollBarButKeepScrollAsync()
        {
            try
            {
                // The folder sits under the user's local application data. WebView2 environments
                // created on the same folder share one browser profile.
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "UniVoiceChanger_WebView2Data");

                CoreWebView2Environment _env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            }
            catch (Exception ex)
            {

            }
        }


        private void CodeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing is built unless the DataContext is already a PayCodeViewModel when Loaded
            // fires. The overlay's click handler captures this particular view model instance.
            if (this.DataContext is PayCodeViewModel vm)
            {
                ShowExpiredOverlay(vm);
                AddLoadingCircle(vm);
            }
        }

        private void CodeView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the XTalkV2 publish platform releases the overlay popup on unload. On other
            // platforms it is left as it was.
            bool isBratevik = false;
            if (AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.XTalkV2)
            {
                isBratevik = true;
            }

            if (isBratevik)
            {
                // Closing the popup, detaching its child and dropping the reference leave nothing
                // of it attached once the control is unloaded.
                if (_overlayPopup != null)
                {
                    _overlayPopup.IsOpen = false;
                    _overlayPopup.Child = null;
                    _overlayPopup = null;
                }
            }
        }


        #region 添加遮罩
        private Popup _overlayPopup;
        private Image _overlayImage;
        /// <summary>
        /// Guard for ShowExpiredOverlay: while this field is non-null, the overlay is not rebuilt.
        /// </summary>
        public Popup _expiredOverlayPopup;// 订单过期
        private Grid _overlayGrid;
        private Border _overlayBorder;
        private Border _contentlayBorder;
        private StackPanel _overStackPanel;
        private Image _refreshImage;
        private TextBlock _textBlock;
        /// <summary>
        /// Builds a 390×410 rounded border in black at alpha 150 of 255 (about 59% opaque), offset
        /// 30 from the top. It holds a centred vertical stack of a 30×30 refresh icon above red,
        /// underlined, localized timeout text.
        /// </summary>
        public void ShowExpiredOverlay(PayCodeViewModel vm)
        {
            if (_expiredOverlayPopup != null) return;

            _overlayBorder = new Border
            {
                Width = 390,
                Height = 410,
                Background = new SolidColorBrush(Color.FromArgb(150, 0, 0, 0)),
                CornerRadius = new CornerRadius(10),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 30, 0, 0 ),
            };

            _overStackPanel=new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Vertical
            };

            // 点击遮罩 → 刷新二维码
            _overStackPanel.MouseLeftButtonDown += (s, e) =>
            {
                vm.RefreshCommand.Execute(null);

            };

            _overlayBorder.Child = _overStackPanel;

            _overlayImage = new Image
            {
                Width = 30,
                Height = 30,
                Source = new BitmapImage(new Uri("pack://application:,,,/VoiceChanger.Shell;component/Images/Vip/refresh_icon111.png"))
            };

            _overStackPanel.Children.Add(_overlayImage);

            // The text comes from language resource key New_Pay_TimeOut. A width of 370 inside the
            // 390 border leaves 10 on each side, and longer translations wrap onto more lines.
            _textBlock=new TextBlock
            {
                Foreground = new SolidColorBrush(Color.FromRgb(255, 67, 38)),
                Text = LanguageHelper.GetValue("New_Pay_TimeOut"),
                Width = 370,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 15,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextDecorations = TextDecorations.Underline,
            };
            _overStackPanel.Children.Add(_textBlock);
        }

        private Popup _loadingPopup;
        private LoadingCircle _loadingCircle1;
        public void AddLoadingCircle(PayCodeViewModel vm)
        {
            // Skips creating the spinner if a loading popup already exists.
            if (_loadingPopup != null) return;

            // FindResource throws if "LoadingCircleLarge" cannot be found from this control's
            // resource lookup, so that style must be defined where the control can reach it.
            _loadingCircle1 = new LoadingCircle
            {
                Width = 120,
                Height = 120,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Style = (Style)this.FindResource("LoadingCircleLarge")
            };

        }

        #endregion  
    }
}
