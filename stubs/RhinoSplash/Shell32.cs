// Stand-in for the Windows shell's file-information call (shell32 SHGetFileInfo) that part 021
// (RhinoSplash) calls through its class RhinoSplash.Shell32, which is not in the repository; compiled
// into RhinoSplash.csproj. There is no Windows shell here: every file type gets the system's generic
// application icon (its small one 16 by 16 pixels), a shared icon that the caller's DestroyIcon leaves alone.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RhinoSplash
{
  internal static class Shell32
  {
    public const uint SHGFI_ICON = 0x000000100;
    public const uint SHGFI_LINKOVERLAY = 0x000008000;
    public const uint SHGFI_LARGEICON = 0x000000000;
    public const uint SHGFI_SMALLICON = 0x000000001;
    public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
    public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
      public IntPtr hIcon;
      public int iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;
    }

    /// <summary>The small icon (SHGFI_SMALLICON) is the system's small icon size, 16 by 16 pixels.</summary>
    static readonly Icon SmallIcon = Icon.FromHandle(new Bitmap(SystemIcons.Application.ToBitmap(), System.Windows.Forms.SystemInformation.SmallIconSize).GetHicon());

    /// <summary>Fills the icon of the file (the generic application icon here); 1 when an icon was asked for.</summary>
    public static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags)
    {
      if ((uFlags & SHGFI_ICON) == 0)
        return IntPtr.Zero;
      psfi.hIcon = (uFlags & SHGFI_SMALLICON) != 0 ? SmallIcon.Handle : SystemIcons.Application.Handle;
      psfi.szDisplayName = System.IO.Path.GetFileName(pszPath);
      return new IntPtr(1);
    }
  }
}
