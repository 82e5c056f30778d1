/*
 * Backs the QR-code pay panel. Goods, pay type and the QR-code order come from GoodsWindowVm;
 * RefreshCommand, run when the user clicks the "order expired" overlay, makes a new QR-code order
 * for the same goods and pay type.
 */
using System.Windows.Input;
using Torlavex.AppBase.Pay;

namespace VoiceChanger.Pay.ViewModel
{
    public class PayCodeViewModel : GoodsWindowVm
    {
        public override string WindowName => "Vip_PayCode_Page";

        /// <summary>
        /// 刷新二维码
        /// </summary>
        public ICommand RefreshCommand => EnsureCommand(RefreshHandle);

        private async void RefreshHandle()
        {
            await LoadQrcodeAsync();
        }
    }
}
