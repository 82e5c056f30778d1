/*
 * Backs the offer shown when the purchase window closes unpaid. It is the close-retention offer:
 * the close goods ids, the crossed-out prices, the title from the first goods, the QR-code order
 * and the ten-minute countdown all come from CloseRetentionViewModel.
 */
namespace VoiceChanger.Pay.ViewModel
{
    public class VipRetainViewModel : CloseRetentionViewModel
    {
    }
}
