using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>WINTRUST_DATA for checking one file, with no UI and no revocation check.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustData
    {
        /// <summary>
        /// The field order is the native layout; StructSize stays first.
        /// </summary>
        private UInt32 StructSize = (UInt32)Marshal.SizeOf(typeof(WinTrustData));
        private IntPtr PolicyCallbackData = IntPtr.Zero;
        private IntPtr SIPClientData = IntPtr.Zero;
        private UInt32 UIChoice = 2; // WTD_UI_NONE
        private WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
        private WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
        private IntPtr FileInfoPtr;
        private WinTrustDataStateAction StateAction = WinTrustDataStateAction.Ignore;
        private IntPtr StateData = IntPtr.Zero;
        private String URLReference = null;
        private WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
        private UInt32 UIContext = 0;

        /// <summary>
        /// The caller keeps fileInfo alive while this data is in use, as it owns the path memory.
        /// </summary>
        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
        }

        ~WinTrustData()
        {
            Marshal.FreeCoTaskMem(FileInfoPtr);
        }
    }
}
