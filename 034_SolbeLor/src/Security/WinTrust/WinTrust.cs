using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>Checks the Authenticode signature embedded in a file (Windows only: wintrust.dll).</summary>
    internal static class WinTrust
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);

        /// <summary>True only when the signature is present and trusted (WinVerifyTrust returns 0). Where
        /// there is no wintrust.dll (not Windows) no signature can be trusted: false.</summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            var fileInfo = new WinTrustFileInfo(fileName);
            uint result;
            try { result = WinVerifyTrust(INVALID_HANDLE_VALUE, WINTRUST_ACTION_GENERIC_VERIFY_V2, new WinTrustData(fileInfo)); }
            catch (DllNotFoundException) { return false; }
            GC.KeepAlive(fileInfo);
            return result == 0;
        }
    }
}
