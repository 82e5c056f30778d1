/*
 * Backs a close-offer window. It loads the close goods ids, marks up crossed-out prices, sorts by
 * price, and picks the title and message from the most expensive goods' type. Any change of
 * SelectedGoods, from the default pick or from the view, starts a new QR-code order through the
 * base LoadQrcodeAsync. A dispatcher timer counts a ten-minute offer down in fixed 41 ms steps
 * until zero. The window passed to LoadedCommand is held weakly so that CloseCommand can close it.
 */
using GalaSoft.MvvmLight.Messaging;
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VoiceChanger.Pay.Extended;
using VoiceChanger.Pay.Tools;

namespace VoiceChanger.Pay.ViewModel
{
    public class CloseRetentionViewModel : GoodsWindowVm
    {
        public override string WindowName => "MainVipPage";

        /// <summary>
        /// True only on the narrower of the two joint-purchase platforms.
        /// </summary>
        public bool IsLenovo => AppManager.Current.AppInfo.Platform == PublishPlatform.pc_lenovo;

        /// <summary>
        /// Backing field for the overridden SelectedGoods, kept here instead of the base storage.
        /// </summary>
        private GoodsInfo _selectedGoods;

        private bool _wxPay;

        private bool _aliPay;

        private bool _isIntermodal;

        /// <summary>
        /// 倒计时时间
        /// </summary>
        private TimeSpan _countdown;

        /// <summary>
        /// 计时器
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        private Uri _imageUir;

        private string _message;

        private string _title;

        /// <summary>
        /// Set by LoadedHandle and read by CloseHandle; a weak reference, so this view model does
        /// not keep the window alive.
        /// </summary>
        private WeakReference<Window> _windows;

        public CloseRetentionViewModel() { }

        #region 属性
        public string Title
        {
            get { return _title; }
            set { SetValue(ref _title, value); }
        }


        public string Message
        {
            get { return _message; }
            set { SetValue(ref _message, value); }
        }


        /// <summary>
        /// Every real change starts a QR-code order without awaiting it; because SetValue's result
        /// is checked, assigning the same goods again sends no request.
        /// </summary>
        public override GoodsInfo SelectedGoods
        {
            get { return _selectedGoods; }
            set
            {
                if (SetValue(ref _selectedGoods, value))
                {
                    LoadQrcodeAsync();
                }
            }
        }

        /// <summary>
        /// 微信支付（单选框）是否选中
        /// </summary>
        public bool WxPay
        {
            // WxPay and AliPay are set here only by LoadGoodsAsync; the pay commands change
            // SelectedPayTypeInfo but not these flags.
            get { return _wxPay; }
            set { SetValue(ref _wxPay, value); }
        }

        /// <summary>
        /// 支付宝支付（单选框）是否选中
        /// </summary>
        public bool AliPay
        {
            get { return _aliPay; }
            set { SetValue(ref _aliPay, value); }
        }

        /// <summary>
        /// 是否显示 微信、支付宝支付选项
        /// </summary>
        public bool IsIntermodal { get => _isIntermodal; set => SetValue(ref _isIntermodal, value); }

        public TimeSpan Countdown
        {
            get
            {
                return _countdown;
            }
            set
            {
                SetValue(ref _countdown, value);
            }
        }
        #endregion

        #region 命令
        /// <summary>
        /// 微信支付命令
        /// </summary>
        public ICommand WxPayCommand => EnsureCommand(WxPayHandle);

        private void WxPayHandle()
        {
            // Becomes null when the payment service lists no WeChat pay type.
            SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().FirstOrDefault(x => x.PayType == PayType.cn_wechat);
        }


        /// <summary>
        /// 支付宝支付命令
        /// </summary>
        public ICommand AliPayCommand => EnsureCommand(AliPayHandle);

        private void AliPayHandle()
        {
            SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().FirstOrDefault(x => x.PayType == PayType.cn_alipay);
        }


        /// <summary>
        /// 联系客服命令
        /// </summary>
        public ICommand ContactServiceCommand => EnsureCommand(ContactServiceHandle);

        /// <summary>
        /// 联系客服
        /// </summary>
        private void ContactServiceHandle()
        {
            // Only closes the window held by the base Window property.
            Window.Close();
        }


        public ICommand LoadedCommand => EnsureCommand<Window>(LoadedHandle);

        /// <summary>
        /// The window arrives as the command parameter from the view's loaded event binding.
        /// </summary>
        private void LoadedHandle(Window window)
        {
            _windows = new WeakReference<Window>(window);
        }


        public ICommand CloseCommand => EnsureCommand(CloseHandle);

        private void CloseHandle()
        {
            // Closes the window only if it has not been collected yet.
            if (_windows.TryGetTarget(out Window window))
            {
                window.Close();
            }
        }



        #endregion

        /// <inheritdoc/>
        public override async Task LoadedAsync()
        {
            // The countdown starts only after the base load has finished.
            await base.LoadedAsync();

            Countdown = TimeSpan.FromMinutes(10);

            // A DataBind-priority timer that ticks every 41 ms on the current dispatcher; Unloaded
            // stops it.
            _dispatcherTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(41), DispatcherPriority.DataBind, DispatcherTimerCallBack, Dispatcher.CurrentDispatcher);

            _dispatcherTimer.Start();
        }


        /// <summary>
        /// Subtracts a fixed 41 ms per tick instead of measuring elapsed time, so ticks the
        /// dispatcher delays are not made up. From 10:00, 14,635 ticks leave -35 ms, and the next
        /// tick clamps it to zero and stops the timer.
        /// </summary>
        private void DispatcherTimerCallBack(object sender, EventArgs e)
        {
            if (Countdown <= TimeSpan.Zero)
            {
                Countdown = TimeSpan.Zero;

                _dispatcherTimer.Stop();

                return;
            }

            Countdown = Countdown.Add(TimeSpan.FromMilliseconds(-41));
        }

        /// <inheritdoc/>
        public override void Unloaded()
        {
            base.Unloaded();

            // The timer is still null when the window closes before the base load has finished.
            _dispatcherTimer?.Stop();
        }

        /// <summary>
        /// The crossed-out price defaults to Price + 20. The yearly happy plan gets + 100 and keeps
        /// its own Desc1, while all other plans get a per-day Desc1. VIP_NORMAL12M gets + 50,
        /// overriding the earlier + 20, so a price of 198 shows OrgPrice 248.
        /// </summary>
        protected override void ChangeGoodsInfo(ref GoodsInfo[] goodsArray)
        {
            foreach (var item in goodsArray)
            {
                //会员/年费会员的展示优惠，单价划线价
                item.OrgPrice = item.Price + 20;

                if (item.VipType == VipType.VIP_YEAR_HAPPY)
                {
                    item.Recommended = true;
                    item.OrgPrice = item.Price + 100;
                }
                else
                {
                    item.Desc1 = $"￥{item.Price / item.VipType.GetDays():0.00}/天";
                }

                if (item.VipType == VipType.VIP_NORMAL12M)
                {
                    item.OrgPrice = item.Price + 50;
                }
                item.Name = item.VipType.GetVipName();
            }
        }

        protected override async Task LoadGoodsAsync()
        {
            if (UIVm.IsInDesignMode)
            {
                return;
            }

            IsGoodsLoading = true;

            try
            {
                ShowDemoGoods();

                // Uses PriceHelper's close-offer goods ids, a separate list from the purchase
                // window's.
                var goodsArray = await AppManager.Current.Payment.GetGoodsByIdsAsync(PriceHelper.GetCloseGoodsIds());

                ChangeGoodsInfo(ref goodsArray);

                GoodsCollection.Clear();

                // Sorted by price, highest first, so the first goods and the default selection are
                // the most expensive.
                goodsArray = goodsArray.OrderByDescending(x => x.Price).ToArray();

                foreach (var item in goodsArray)
                {
                    if (item.VipType == VipType.VIP_YEAR_HAPPY)
                    {
                        item.Recommended = true;
                    }


                    item.Name = item.VipType.GetVipName();

                    GoodsCollection.Add(item);
                }

                // Title and message follow the first goods' VipType; any type other than the three
                // listed leaves both unchanged.
                if (goodsArray.FirstOrDefault() is not null)
                {
                    var goods = goodsArray.FirstOrDefault();

                    if (goods != null)

                        switch (goods.VipType)
                        {
                            case VipType.VIP_MONTH_HAPPY:

                                Message = "一个月低价体验";

                                Title = "月度会员超值购";

                                break;

                            case VipType.VIP_NORMAL2M:

                                Message = "三个月低价体验";

                                Title = "季度会员超值购";

                                break;

                            case VipType.VIP_YEAR_HAPPY:

                                Message = "永久会员低价体验";

                                Title = "永久会员超值购";

                                break;
                        }
                }

                // On joint-purchase platforms the WxPay and AliPay radio flags are left untouched
                // below.
                IsIntermodal = AppManager.Current.AppInfo.Platform == PublishPlatform.lv_pc || AppManager.Current.AppInfo.Platform == PublishPlatform.pc_lenovo;

                SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().First();

                // 联名购买不需要 支付选择
                if (!IsIntermodal)
                {
                    WxPay = SelectedPayTypeInfo.PayType == PayType.cn_wechat;

                    AliPay = SelectedPayTypeInfo.PayType == PayType.cn_alipay;
                }

                // Assigning through the overridden setter also starts the QR-code request for this
                // default.
                SelectedGoods = GoodsCollection.FirstOrDefault();
            }
            catch
            {
                // Any failure, including First() on an empty pay-type list, ends with demo goods
                // shown.
                ShowDemoGoods();
            }

            IsGoodsLoading = false;
        }

    }
}
