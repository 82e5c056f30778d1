/*
 * Wraps the Windows LoadLibrary, GetProcAddress and FreeLibrary calls. It keeps one module handle
 * per instance and turns an export address into a typed managed delegate; a zero handle means
 * nothing is loaded.
 */
namespace Torlavex.Qh360Sdk.Native
{
    using System;
    using System.Runtime.InteropServices;

    internal class NativeDllLoader
    {
        /// <summary>
        /// Instance field. Zero is the not-loaded state that every member checks.
        /// </summary>
        private nint _hModule = IntPtr.Zero;

        #region dll import

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "LoadLibrary")]
        private static extern nint LoadLibrary(string libname);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GetProcAddress")]
        private static extern nint GetProcAddress(nint hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(nint hModule);
        #endregion dll import

        public bool IsLoaded => _hModule != IntPtr.Zero;

        public void LoadDll(string path)
        {
            _hModule = LoadLibrary(path);
            if (_hModule == IntPtr.Zero)
            {
                // The exception carries no message. The Win32 error recorded through SetLastError
                // can still be read with Marshal.GetLastWin32Error right after the failure.
                throw new DllNotFoundException();
            }
        }

        public void FreeDll()
        {
            if (_hModule != IntPtr.Zero)
            {
                FreeLibrary(_hModule);
                // Clearing the handle makes IsLoaded false, and GetDelegate refuses further
                // lookups.
                _hModule = IntPtr.Zero;
            }
        }

        public T GetDelegate<T>()
            where T : Delegate
        {
            if (_hModule == IntPtr.Zero)
            {
                throw new InvalidOperationException("DLL file not loaded.");
            }

            // Looks the export up by the delegate type's simple name, so GetDelegate<SDK360_Pay>()
            // asks for the export "SDK360_Pay".
            string procName = typeof(T).Name;
            var pFunc = GetProcAddress(_hModule, procName);
            if (pFunc == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException();
            }

            // The calling convention and string marshalling come from T's UnmanagedFunctionPointer
            // attribute.
            return Marshal.GetDelegateForFunctionPointer<T>(pFunc);
        }
    }
}
