/*
 * A bindable GoodsBase model holding a payment web link, its creation time and a pay-way code.
 * InitModel builds one from a link and a timestamp. Each setter stores through SetValue and then
 * raises PropertyChanged by name itself, so listeners are notified on every assignment.
 */
using System;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;

namespace VoiceChanger.Pay.ViewModel
{
    public class PayLinkModel: GoodsBase
    {

        public override string WindowName => "Vip_PayLink_Page";

        private string _payWebLink;
        public string PayWebLink
        {
            get
            {
                return _payWebLink;
            }
            set
            {
                SetValue(ref _payWebLink, value);

                OnPropertyChanged("PayWebLink");
            }
        }

        private DateTime _creatTime;

        public DateTime CreatTime
        {
            get
            {
                return _creatTime;
            }
            set
            {
                SetValue(ref _creatTime, value);
                OnPropertyChanged("CreatTime");
            }
        }
        /// <summary>
        /// Starts with a fixed pay-way code; InitModel leaves it at this default.
        /// </summary>
        private string _payssionPayWay1="sberpay_ru";
        public string PayssionPayWay1
        {
            get
            {
                return _payssionPayWay1;
            }
            set
            {
                SetValue(ref _payssionPayWay1, value);
                OnPropertyChanged("PayssionPayWay1");
            }
        }
        /// <summary>
        /// Sets only the link and the creation time.
        /// </summary>
        public static PayLinkModel InitModel(string links,DateTime times)
        {
            PayLinkModel payLinkModel = new PayLinkModel();
            payLinkModel.PayWebLink = links;
            payLinkModel.CreatTime = times;
            return payLinkModel;
        }
    }
}
