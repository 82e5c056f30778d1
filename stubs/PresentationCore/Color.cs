// Test-run stand-in (Mono only), as KeyGesture.cs: the pay kinds' virtual BrandColor is a Color?, so their
// classes (e.g. the 360 QR pay of Torlavex.AppBase) cannot load without a Color in an assembly of this name.
namespace System.Windows.Media
{
    public struct Color
    {
    }
}
