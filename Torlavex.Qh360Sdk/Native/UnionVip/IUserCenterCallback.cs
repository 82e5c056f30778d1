/*
 * The callback interface the user-center object calls back on: once when initialization ends and
 * for every JSON-RPC reply or notification (a UTF-8 NUL-terminated text pointer).
 */
namespace Torlavex.Qh360Sdk.Native.UnionVip
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// 360 密助用户中心回调接口.
    /// </summary>
    [ComVisible(true)]
    [Guid("2A7C4D19-8B3E-4F60-A5D2-7E9C1B0F4A63")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUserCenterCallback
    {
        [PreserveSig]
        int InitializeComplete(int iStatus);

        [PreserveSig]
        int Invoke(nint lpcszRPC);
    }
}
