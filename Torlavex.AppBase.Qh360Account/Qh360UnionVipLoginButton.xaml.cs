/*
 * WPF login button for the 360 union VIP account. When the user is logged out, a click starts the
 * app account's TryLoginAsync with the hosting window. When logged in, the user card opens either
 * on hover or on click, as IsHoverPopup chooses. ShowUserCardAsync converts the control's bounds
 * to screen coordinates and hands them to the extension method. TaskExtensions.Await lets
 * synchronous handlers start a task and route its outcome to callbacks.
 */
using static Torlavex.Common.TorlavexDev;
using Torlavex.Qh360Sdk;
using Torlavex.Qh360Sdk.Models.UnionVip;
using Torlavex.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Torlavex.AppBase.Qh360Account
{
    /// <summary>
    /// Qh360UnionVipLoginButton.xaml 的交互逻辑
    /// </summary>
    public partial class Qh360UnionVipLoginButton : UserControl
    {
        /// <summary>
        /// Defaults to true, so the card opens on mouse enter, and clicks while logged in do
        /// nothing until this is set to false.
        /// </summary>
        public static readonly DependencyProperty IsHoverPopupProperty =
            DependencyProperty.Register("IsHoverPopup", typeof(bool), typeof(Qh360UnionVipLoginButton), new PropertyMetadata(true));

        public bool IsHoverPopup
        {
            get { return (bool)GetValue(IsHoverPopupProperty); }
            set { SetValue(IsHoverPopupProperty, value); }
        }
        public Qh360UnionVipLoginButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts each task without waiting for it. Failures are logged through the Await error
        /// callback rather than thrown into the click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!AppManager.Current.Account.IsLogin)
            {
                var window = UIEx.GetParent<Window>(this);
                AppManager.Current.Account.TryLoginAsync(window).Await(() =>
                {
                }, ex =>
                {
                    Logger.Error(ex, nameof(Button_Click));
                });
            }
            else
            {
                if (!IsHoverPopup)
                {
                    ShowUserCardAsync().Await(() =>
                    {
                    }, ex =>
                    {
                        Logger.Error(ex, nameof(Button_Click));
                    });
                }
            }
        }

        /// <summary>
        /// Shows the card only when hover mode is on and the user is logged in; otherwise mouse
        /// enter is ignored.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsHoverPopup && AppManager.Current.Account.IsLogin)
            {
                ShowUserCardAsync().Await(() =>
                {
                }, ex =>
                {
                    Logger.Error(ex, nameof(Button_MouseEnter));
                });
            }
        }

        private async Task ShowUserCardAsync()
        {
            // Maps the centre point to the screen, then rebuilds the rectangle around it from the
            // control's size, scaled like PointToScreen from device-independent units to screen
            // pixels. Example: at 100% a 40x30 control whose centre maps to (500,300) gives Left
            // 480, Top 285, Right 520, Bottom 315; at 150% it gives Left 470, Top 277, Right 530,
            // Bottom 322. The int casts truncate any fractional values toward zero.
            Point relativeLocation = new Point(ActualWidth / 2, ActualHeight / 2);
            var dpi = VisualTreeHelper.GetDpi(this);
            var buttonW = ActualWidth * dpi.DpiScaleX;
            var buttonH = ActualHeight * dpi.DpiScaleY;
            Point screenLocation = PointToScreen(relativeLocation);
            int left = (int)(screenLocation.X - buttonW / 2);
            int top = (int)(screenLocation.Y - buttonH / 2);
            int right = (int)(screenLocation.X + buttonW / 2);
            int bottom = (int)(screenLocation.Y + buttonH / 2);

            await AppManager.Current.Account.ShowUserCardPopupAsync(new Qh360UnionVipRect()
            {
                Left = left,
                Top = top,
                Right = right,
                Bottom = bottom
            });
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Being async void lets the caller start the task without waiting for it. completeCallback
        /// runs only after a successful await. Any exception from the task or from completeCallback
        /// goes to errorCallback. Null callbacks are skipped.
        /// </summary>
        public static async void Await(this Task task, Action completeCallback, Action<Exception> errorCallback)
        {
            try
            {
                await task;
                completeCallback?.Invoke();
            }
            catch (Exception ex)
            {
                errorCallback?.Invoke(ex);
            }
        }
    }
}
