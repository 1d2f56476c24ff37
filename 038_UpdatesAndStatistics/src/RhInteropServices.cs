#pragma warning disable CA1060 // Move pinvokes to native methods class

using System;
using System.Runtime.InteropServices;

namespace UpdatesAndStatistics
{
  internal static class RhInteropServices
  {
    public const uint SWP_NOMOVE = 0x0002;
    public const uint SWP_NOZORDER = 0x0004;
    public const uint SWP_NOREDRAW = 0x0008;
    public const uint SWP_NOACTIVATE = 0x0010;
    public const uint SWP_FRAMECHANGED = 0x0020;
    public const uint SWP_SHOWWINDOW = 0x0040;
    public const uint SWP_HIDEWINDOW = 0x0080;
    public const uint SWP_NOCOPYBITS = 0x0100;
    public const uint SWP_NOOWNERZORDER = 0x0200;
    public const uint SWP_NOSENDCHANGING = 0x0400;

    /// <summary>
    /// Several flags share a value: DRAWFRAME equals FRAMECHANGED and NOREPOSITION equals
    /// NOOWNERZORDER, so combining them adds no bit.
    /// </summary>
    public const uint SWP_DRAWFRAME = 0x0020;
    public const uint SWP_NOREPOSITION = 0x0200;
    public const uint SWP_DEFERERASE = 0x2000;
    public const uint SWP_ASYNCWINDOWPOS = 0x4000;

    /// <summary>
    /// unchecked keeps the high flag bit as a signed int, matching how extended styles are usually
    /// held.
    /// </summary>
    public const int WS_EX_COMPOSITED = unchecked((int)0x02000000);

    public const uint WM_KEYDOWN = 0x0100;
    public const uint WM_KEYUP = 0x0101;
    public const uint WM_SYSKEYDOWN = 0x0104;
    public const uint WM_ERASEBKGND = 0x0014;

    public const uint VK_SHIFT = 0x10;
    public const uint VK_CONTROL = 0x11;
    public const uint VK_ESCAPE = 0x1b;

    public const uint LM_STRETCH = 0x0001;
    public const uint LM_HORZ = 0x0002;
    public const uint LM_MRUWIDTH = 0x0004;
    public const uint LM_HORZDOCK = 0x0008;
    public const uint LM_VERTDOCK = 0x0010;
    public const uint LM_LENGTHY = 0x0020;
    public const uint LM_COMMIT = 0x0040;

    /// <summary>
    /// BYCOMMAND is zero, so it is the default when neither flag is given.
    /// </summary>
    public const uint MF_BYCOMMAND = 0x00000000;
    public const uint MF_BYPOSITION = 0x00000400;

    /// <summary>
    /// https://msdn.microsoft.com/library/windows/desktop/ms649036.aspx
    /// Sent to a button with the BS_SPLITBUTTON 
    /// or BS_DEFSPLITBUTTON style or to a command link button to set the shield icon.
    /// This message has no effect if the user is not running with Administrator privileges
    ///
    /// Based on https://google.github.io/styleguide/csharp-style.html#p-invoke
    /// </summary>
    /// <param name="hWnd">A handle to the button control window.</param>
    /// <param name="msg">BCM_SETSHIELD == 0x0000160C</param>
    /// <param name="wParam">Must be zero</param>
    /// <param name="lParam">TRUE to display the bitmap; FALSE otherwise.</param>
    /// <returns>TRUE if successful; otherwise FALSE.</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint SendMessageW(
        System.Runtime.InteropServices.HandleRef hWnd,
        uint msg,
        nint wParam,
        nint lParam);

    /// <summary>
    /// Puts the UAC admin shield icon next to a button.
    /// </summary>
    /// <param name="b"></param>
    public static void EnableElevateIcon_BCM_SETSHIELD(System.Windows.Forms.Button? b)
    {
      // A null button is ignored, so callers may pass an optional control without checking it
      // first.
      if (null == b)
        return;

      // The shield only renders on a system-drawn button, so FlatStyle.System must be set before
      // the message is sent.
      b.FlatStyle = System.Windows.Forms.FlatStyle.System;
      const uint BCM_SETSHIELD = 0x0000160C;

      // Reading b.Handle creates the window handle if it does not exist yet; HandleRef keeps the
      // button alive until the native call returns.
      SendMessageW(new System.Runtime.InteropServices.HandleRef(b, b.Handle),
          BCM_SETSHIELD,
          IntPtr.Zero,
          (IntPtr)1);
    }
  }
}
