/*
 * Saved window location: a screen device name plus left and top coordinates.
 */
namespace VoiceChanger.Core.Configurations;

public class WindowPosition
{
    public string ScreenDeviceName { get; set; }
    public double Left { get; set; }
    public double Top { get; set; }
}
