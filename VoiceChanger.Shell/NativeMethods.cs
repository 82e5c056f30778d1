/*
 * Declares user32 imports for posting window messages and registering named messages, and
 * registers the WM_SHOWME message once when the class initializes.
 */
using System;
using System.Runtime.InteropServices;

namespace VoiceChanger.Shell;

public static class NativeMethods
{
    public const int HWND_BROADCAST = 0xFFFF;
    public const int WM_CLOSE = 0x10;
    [DllImport("user32")]
    public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    [DllImport("user32")]
    public static extern int RegisterWindowMessage(string message);
    public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");
}
