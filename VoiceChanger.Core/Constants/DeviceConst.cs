/*
 * Holds the virtual audio device's name string as a constant.
 */
namespace VoiceChanger.Core.Constants;

public class DeviceConst
{
    public const string VirtualDevice = "Dorrovan Virtual Audio";
}
