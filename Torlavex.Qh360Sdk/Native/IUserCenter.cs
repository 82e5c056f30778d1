/*
 * The user-center COM interface that SDK360_CreateUserCenterInterface returns. The methods return
 * their HRESULT, which the helper checks against S_OK itself.
 */
namespace Torlavex.Qh360Sdk.Native
{
    using System.Runtime.InteropServices;
    using Torlavex.Qh360Sdk.Native.UnionVip;

    /// <summary>
    /// 360 密助用户中心接口.
    /// </summary>
    [ComImport]
    [Guid("6E0B3A1C-5F2D-4C8E-9A47-3D1B2E6F8C90")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUserCenter
    {
        [PreserveSig]
        int Initialize([MarshalAs(UnmanagedType.LPWStr)] string iconPath, [MarshalAs(UnmanagedType.LPWStr)] string iconIndex, IUserCenterCallback callback);

        [PreserveSig]
        int Uninitialize();

        /// <param name="lpcszRPC">UTF-8 NUL结尾的JSON-RPC文本.</param>
        [PreserveSig]
        int Invoke(nint lpcszRPC);
    }
}
