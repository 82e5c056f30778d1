/*
 * The shared VIP-window parameters object kept in ConstainHelp.VipParm.
 */
namespace AnalysisReport
{
    public class VipParmModel
    {
    }
}
