/*
 * Drives the main membership purchase window. On load it fills four fixed question-and-answer
 * entries and starts a ten-minute offer countdown. It also overrides the goods hooks: purchase
 * goods are fetched, rewritten for display in ChangeGoodsInfo, sorted, and given a default goods
 * and pay type. The WeChat and Alipay commands set a radio flag and SelectedPayTypeInfo, and
 * LoadQrcodeAsync turns the selected goods and pay type into a QR-code order. The countdown loop
 * and the dispatcher timer both run until Unloaded cancels the token source and stops the timer.
 */
using GalaSoft.MvvmLight.Command;
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VoiceChanger.Pay.Extended;
using VoiceChanger.Pay.Tools;
using VoiceChanger.Pay.View;

namespace VoiceChanger.Pay.ViewModel
{
    /// <summary>
    /// Builds on GoodsWindowVm, which supplies GoodsCollection, SelectedGoods, SelectedPayTypeInfo
    /// and the QR-code state used below; this class adds coupon, countdown, payment radio and
    /// question-and-answer display state.
    /// </summary>
    public class ClassicVipPurchaseViewModel : GoodsWindowVm
    {

        /// <summary>
        /// The close retention view model reports the same window name.
        /// </summary>
        public override string WindowName => "MainVipPage";

        #region 属性
        private bool _isUseCoupon;
        /// <summary>
        /// Flat amount added to the yearly plan's price to form its crossed-out original price, and
        /// shown in that plan's '立减' tag; a price of 98 gives OrgPrice 598.
        /// </summary>
        private int _discount = 500;
        /// <summary>
        /// 是否使用了优惠券
        /// </summary>
        public bool IsUseCoupon
        {
            get { return _isUseCoupon; }
            set { SetValue(ref _isUseCoupon, value); }
        }
        private string _priceDiscountCoupon;
        /// <summary>
        /// 优惠券抵扣金额（格式化的）
        /// </summary>
        public string PriceDiscountCoupon
        {
            get { return _priceDiscountCoupon; }
            set { SetValue(ref _priceDiscountCoupon, value); }
        }
        /// <summary>
        /// Remaining offer time, recomputed from _endDateTime on each pass of CountDown and clamped
        /// at zero.
        /// </summary>
        private TimeSpan _countDownTimeSpan;
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Created inside CountDown and cancelled in Unloaded, which is the only way the countdown
        /// loop ends.
        /// </summary>
        private System.Threading.CancellationTokenSource _countDownTokenSource;
        /// <summary>
        /// 倒计时时间
        /// </summary>
        public TimeSpan CountDownTimeSpan
        {
            get { return _countDownTimeSpan; }
            set
            {
                SetValue(ref _countDownTimeSpan, value);
            }
        }
        /// <summary>
        /// Minute, Second and Millisecond are display strings cut from CountDownTimeSpan by the
        /// countdown loop, zero-padded to two, two and three digits.
        /// </summary>
        private string _minute;

        public string Minute
        {
            get { return _minute; }
            set { SetValue(ref _minute, value); }
        }
        private string _second;

        public string Second
        {
            get { return _second; }
            set { SetValue(ref _second, value); }
        }
        private string _millisecond;

        public string Millisecond
        {
            get { return _millisecond; }
            set { SetValue(ref _millisecond, value); }

        }
        //支付宝支付
        private bool _isAliPay;
        /// <summary>
        /// Set to true by AliPayHandle; LoadGoodsAsync is the only place here that derives it from
        /// the default pay type.
        /// </summary>
        public bool IsAliPay
        {
            get { return _isAliPay; }
            set
            {
                SetValue(ref _isAliPay, value);
            }
        }
        //微信支付
        private bool _isWechatPay;
        /// <summary>
        /// Set to true by WechatHandle; as with IsAliPay, only LoadGoodsAsync sets it from the
        /// default pay type.
        /// </summary>
        public bool IsWechatPay
        {
            get { return _isWechatPay; }
            set
            {
                SetValue(ref _isWechatPay, value);
            }
        }

        //是否显示登录窗口
        private bool _isDispalyLoginView;

        public bool IsDispalyLoginView
        {
            get { return _isDispalyLoginView; }
            set { SetValue(ref _isDispalyLoginView, value); }
        }
        /// <summary>
        /// 是否显示进度条
        /// </summary>
        private bool _isShowProgressBar;

        public bool IsShowProgressBar
        {
            get { return _isShowProgressBar; }
            set { SetValue(ref _isShowProgressBar, value); }
        }
        private bool _isShowVIPPrivilege;
        /// <summary>
        /// 是否显示VIP特权
        /// </summary>
        public bool IsShowVIPPrivilege
        {
            get { return _isShowVIPPrivilege; }
            set { SetValue(ref _isShowVIPPrivilege, value); }
        }

        /// <summary>
        /// 立减金额
        /// </summary>
        public int Discount
        {
            get { return _discount; }
            set { SetValue(ref _discount, value); }
        }

        /// <summary>
        /// 联名购买
        /// </summary>
        public bool IsIntermodal { get => _isIntermodal; set => SetValue(ref _isIntermodal, value); }

        /// <summary>
        /// True only on the narrower of the two joint-purchase platforms, so whenever it is true
        /// IsIntermodal is true as well.
        /// </summary>
        public bool LenovoIntermodal { get => _lenovoIntermodal; set => SetValue(ref _lenovoIntermodal, value); }

        /// <summary>
        /// Filled by LoadedAsync; each entry pairs an asker avatar and question with an answer
        /// avatar and answer.
        /// </summary>
        public ObservableCollection<AskModel> AskLists { get; set; } = new ObservableCollection<AskModel>();

        #endregion

        #region 命令

        /// <summary>
        /// 微信支付
        /// </summary>
        public ICommand WechatCommand { get; set; }

        /// <summary>
        /// 支付宝支付
        /// </summary>
        public ICommand AliPayCommand { get; set; }

        /// <summary>
        /// 联系客服
        /// </summary>
        public ICommand ContactServiceCommand { get; set; }

        /// <summary>
        /// 窗口关闭中
        /// </summary>
        public ICommand CloseingCommand { get; set; }

        #endregion
        private bool _isIntermodal;

        private bool _lenovoIntermodal;

        private string _discountPriceString = "";

        private DateTime _endDateTime;

        public ClassicVipPurchaseViewModel ()
        {
            WechatCommand = EnsureCommand(WechatHandle);

            AliPayCommand = EnsureCommand(AliPayHandle);

            ContactServiceCommand = EnsureCommand(ContactServiceHandle);

            // A typed RelayCommand, so a bound closing event can hand over its CancelEventArgs.
            CloseingCommand = new RelayCommand<CancelEventArgs>(CloseingHandle);
        }

        private void CloseingHandle (CancelEventArgs args)
        {
        }

        /// <summary>
        /// 微信支付
        /// </summary>
        private void WechatHandle ()
        {
            IsWechatPay = true;
            // If the payment service lists no WeChat pay type, SelectedPayTypeInfo becomes null
            // while IsWechatPay is still true.
            SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().FirstOrDefault(x => x.PayType == PayType.cn_wechat);
        }
        /// <summary>
        /// 支付宝支付
        /// </summary>
        private void AliPayHandle ()
        {
            IsAliPay = true;
            // Same as WechatHandle, but matching the Alipay pay type; it yields null when none is
            // registered.
            SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().FirstOrDefault(x => x.PayType == PayType.cn_alipay);
        }
        /// <summary>
        /// 联系客服
        /// </summary>
        private void ContactServiceHandle ()
        {
            var serviceView = new ContactServiceView();

            var win = Window;

            // The contact dialog is centred on this purchase window only when one is attached;
            // otherwise it opens at its default place, and ShowDialog blocks until it closes.
            if (win != null)
            {
                serviceView.Owner = win;

                serviceView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            serviceView.ShowDialog();
        }
        /// <inheritdoc/>
        public override Task LoadedAsync ()
        {
            // Started without being awaited. Each await of Task.Delay resumes on the captured
            // dispatcher context, so the bound countdown strings are updated on the UI thread.
            CountDown();

            // Coupon display is switched on at every load, whatever the goods are.
            IsUseCoupon = true;

            AskLists.Add(new AskModel
            {
                AvatorAsk = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon.png",
                AskContent = "你们用着感觉怎么样？变声自然吗？会不会很假？",
                AvatorAnswer = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon1.png",
                AnswerContent = "我用了好几天了，声音特别自然，一点都不机械，不管是聊天还是打游戏都很真实，完全听不出来是变声，效果真的超出预期。"
            });
            AskLists.Add(new AskModel
            {
                AvatorAsk = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon2.png",
                AskContent = "实时变声延迟高吗？会不会跟不上说话？",
                AvatorAnswer = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon3.png",
                AnswerContent = "一点都不卡，实时变声特别及时，几乎是同步的，说话立刻就变声，玩游戏、连麦都特别稳，不会断音也不会跑调。"
            });
            AskLists.Add(new AskModel
            {
                AvatorAsk = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon4.png",
                AskContent = "录音可以变声吗？操作麻烦不？",
                AvatorAnswer = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon5.png",
                AnswerContent = "可以的，录音完直接就能切换音色，操作特别简单，几步就搞定，不用懂复杂设置，新手也能轻松上手。"
            });
            AskLists.Add(new AskModel
            {
                AvatorAsk = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon6.png",
                AskContent = "软件有问题的话有人处理吗？",
                AvatorAnswer = "pack://application:,,,/VoiceChanger.Pay;component/PayImages/vip_user_icon7.png",
                AnswerContent = "有的，人工客服很负责，有问必答，遇到不会设置或者小问题都能快速解决，用起来特别安心。"
            });

            // Starting value only; CountDown overwrites it on each pass from _endDateTime.
            CountDownTimeSpan = TimeSpan.FromMinutes(10);

            // A background-priority timer that ticks every 41 ms, about 24 times a second, on the
            // current dispatcher; Unloaded stops it.
            _dispatcherTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(41), DispatcherPriority.Background, DispatcherTimerCallBack, Dispatcher.CurrentDispatcher);

            // The offer ends ten minutes after load. The countdown subtracts the current time from
            // this value, so delayed passes do not make the display drift.
            _endDateTime = DateTime.Now.AddMinutes(10);

            _dispatcherTimer.Start();

            return base.LoadedAsync();
        }

        /// <summary>
        /// Rewrites each goods item in place. Name comes from its VipType, and Desc1 is price per
        /// day: a price of 30 on a 30-day type gives '折合：￥1.00 元/天'. The yearly happy plan also
        /// gets OrgPrice = Price + Discount, the recommended flag, a '立减' tag, and a fixed per-day
        /// text that replaces the computed one. A VipType whose GetDays is 0 makes the decimal
        /// division throw; LoadGoodsAsync catches that and shows demo goods.
        /// </summary>
        protected override void ChangeGoodsInfo (ref GoodsInfo[] goodsArray)
        {
            foreach (var item in goodsArray)
            {
                item.Name = item.VipType.GetVipName();

                item.Desc1 = $"折合：￥{item.Price / item.VipType.GetDays():0.00} 元/天";

                if (item.VipType == VipType.VIP_YEAR_HAPPY)
                {
                    item.OrgPrice = item.Price + Discount;

                    item.Recommended = true;

                    item.Desc2 = $"立减{Discount}";

                    item.Desc1 = "折合: ￥0.01元/天";
                }
            }
        }

        protected override async Task LoadGoodsAsync ()
        {
            // Uses PriceHelper's purchase goods id list rather than the close-offer list.
            await LoadGoodsAsync(PriceHelper.GetPurchaseGoodsIds());
        }

        /// <summary>
        /// Demo goods are shown first so the list is not empty during the request, then the fetched
        /// goods replace them. Any exception from the fetch, the rewrite or pay-type lookup is
        /// swallowed, and ShowDemoGoods runs again. Design mode returns before IsGoodsLoading is
        /// touched.
        /// </summary>
        private async Task LoadGoodsAsync (string[] ids)
        {
            if (UIVm.IsInDesignMode)
            {
                return;
            }

            IsGoodsLoading = true;

            try
            {
                ShowDemoGoods();

                var goodsArray = await AppManager.Current.Payment.GetGoodsByIdsAsync(ids);

                ChangeGoodsInfo(ref goodsArray);

                GoodsCollection.Clear();
                // Sorted by the underlying VipType enum value in descending order, not by price or
                // duration.
                goodsArray = goodsArray.OrderByDescending(x => x.VipType).ToArray();

                foreach (var item in goodsArray)
                {
                    GoodsCollection.Add(item);
                }

                var platform = AppManager.Current.AppInfo.Platform;

                IsIntermodal = platform == PublishPlatform.lv_pc || platform == PublishPlatform.pc_lenovo;

                LenovoIntermodal = platform == PublishPlatform.pc_lenovo;

                // First() throws when the payment service lists no pay types, which sends control
                // to the catch below.
                SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().First();

                // 联名购买不需要 支付选择
                if (!IsIntermodal)
                {
                    IsWechatPay = SelectedPayTypeInfo.PayType == PayType.cn_wechat;

                    IsAliPay = SelectedPayTypeInfo.PayType == PayType.cn_alipay;
                }

                // Selects the first goods after sorting, or null when the service returned none.
                SelectedGoods = GoodsCollection.FirstOrDefault();
            }
            catch
            {
                ShowDemoGoods();
            }

            // Reset after both success and failure, because the catch swallows the exception.
            IsGoodsLoading = false;
        }

        /// <summary>
        /// The loop sees the cancellation at its next loop check, after its current 41 ms delay
        /// ends.
        /// </summary>
        public override void Unloaded ()
        {
            base.Unloaded();

            _countDownTokenSource?.Cancel();

            _dispatcherTimer.Stop();
        }

        private void DispatcherTimerCallBack (object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Recomputes the remaining offer time about every 41 ms until cancelled, and clamps it at
        /// zero. With 9 min 5.25 s left, it sets Minute '09', Second '05' and Millisecond '250'.
        /// After zero it keeps running and keeps writing zeros.
        /// </summary>
        private async Task CountDown ()
        {
            try
            {
                var tokenSource = new System.Threading.CancellationTokenSource();

                // Published so Unloaded can cancel this loop.
                _countDownTokenSource = tokenSource;

                while (!tokenSource.IsCancellationRequested)
                {
                    tokenSource.Token.ThrowIfCancellationRequested();

                    // Taken from the wall clock rather than decremented, so missed or late passes
                    // do not accumulate error.
                    CountDownTimeSpan = _endDateTime - DateTime.Now;

                    if (CountDownTimeSpan <= TimeSpan.Zero)
                    {
                        CountDownTimeSpan = TimeSpan.Zero;
                    }

                    Minute = CountDownTimeSpan.Minutes.ToString("D2");

                    Second = CountDownTimeSpan.Seconds.ToString("D2");

                    Millisecond = CountDownTimeSpan.Milliseconds.ToString("D3");

                    await Task.Delay(41);
                }
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Creates a QR-code order for the selected goods and pay type. It returns without touching
        /// the loading flags when the user is not logged in, QR-code mode is off, or no goods id is
        /// selected. On failure it clears the image and sets QrcodeError, and IsQrcodeLoading is
        /// reset on both paths.
        /// </summary>
        protected override async Task LoadQrcodeAsync ()
        {
            if (!AppManager.Current.Account.IsLogin)
            {
                return;
            }

            if (!IsQrcodePayMode)

                return;

            if (string.IsNullOrWhiteSpace(SelectedGoods?.Id))

                return;

            IsQrcodeLoading = true;

            QrcodeError = false;

            try
            {
                var payment = AppManager.Current.Payment;

                // The order carries the goods' actual Price, not the crossed-out OrgPrice; the pay
                // type comes from the base GetPayTypeInfo, and the window goes to the payment
                // call.
                var order = await payment.CreateQrcodeOrderAsync(new OrderInfo
                {
                    GoodsId = SelectedGoods.Id,

                    PayType = GetPayTypeInfo().PayType,

                    Price = SelectedGoods.Price,

                    GoodsType = SelectedGoods.GoodsType,

                    BuyCount = SelectedGoods.BuyCount,

                    FunctionId = SelectedGoods.FunctionId,

                    Source = Source
                }, Window);

                QrcodeImage = order.QrcodeImage;
            }
            catch
            {
                QrcodeImage = null;

                QrcodeError = true;
            }

            IsQrcodeLoading = false;
        }
    }
    /// <summary>
    /// Display data for one question-and-answer entry; the avatar properties hold pack URIs to
    /// images in the VoiceChanger.Pay assembly.
    /// </summary>
    public class AskModel
    {
        // 头像
        public string AvatorAsk { get; set; }
        public string AskContent { get; set; }
        public string AvatorAnswer { get; set; }
        public string AnswerContent { get; set; }
    }
}
