/*
 * Managed mirror of the native WinTrust file-info record, laid out sequentially with Unicode
 * strings; the file path is copied into COM task memory on construction and freed by the
 * finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>WinTrustFileInfo</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo
    {
        /// <summary>
        /// Filled from the marshaled size of this class, so native code sees the record's real
        /// length.
        /// </summary>
        private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustFileInfo));
        private IntPtr pszFilePath;
        private IntPtr hFile = IntPtr.Zero;
        private IntPtr pgKnownSubject = IntPtr.Zero;

        /// <summary>WinTrustFileInfo</summary>
        /// <param name="_filePath">full file path</param>
        public WinTrustFileInfo(String _filePath)
        {
            pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
        }

        /// <summary>~WinTrustFileInfo</summary>
        ~WinTrustFileInfo()
        {
            Marshal.FreeCoTaskMem(pszFilePath);
        }
    }
}
