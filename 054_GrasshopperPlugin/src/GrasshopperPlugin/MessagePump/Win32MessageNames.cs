/*
 * Turns a Win32 message number into a readable label. It tries a fixed table of common messages
 * first, then the WM_USER, WM_APP and registered-message ranges, and falls back to the number in
 * hex.
 */
using System.Collections.Generic;

namespace GrasshopperPlugin.MessagePump
{
    /// <summary>Names of the common Win32 window messages, for the monitor's charts and reports.</summary>
    internal static class Win32MessageNames
    {
        /// <summary>
        /// Any number missing from this table falls through to the range checks in Get.
        /// </summary>
        static readonly Dictionary<uint, string> _names = new Dictionary<uint, string>
        {
            { 0x0000, "WM_NULL" }, { 0x0001, "WM_CREATE" }, { 0x0002, "WM_DESTROY" }, { 0x0003, "WM_MOVE" },
            { 0x0005, "WM_SIZE" }, { 0x0006, "WM_ACTIVATE" }, { 0x0007, "WM_SETFOCUS" }, { 0x0008, "WM_KILLFOCUS" },
            { 0x000C, "WM_SETTEXT" }, { 0x000D, "WM_GETTEXT" }, { 0x000F, "WM_PAINT" }, { 0x0010, "WM_CLOSE" },
            { 0x0012, "WM_QUIT" }, { 0x0014, "WM_ERASEBKGND" }, { 0x0018, "WM_SHOWWINDOW" }, { 0x001C, "WM_ACTIVATEAPP" },
            { 0x0020, "WM_SETCURSOR" }, { 0x0021, "WM_MOUSEACTIVATE" }, { 0x0024, "WM_GETMINMAXINFO" },
            { 0x0046, "WM_WINDOWPOSCHANGING" }, { 0x0047, "WM_WINDOWPOSCHANGED" }, { 0x004E, "WM_NOTIFY" },
            { 0x007F, "WM_GETICON" }, { 0x0083, "WM_NCCALCSIZE" }, { 0x0084, "WM_NCHITTEST" }, { 0x0085, "WM_NCPAINT" },
            { 0x0086, "WM_NCACTIVATE" }, { 0x00A0, "WM_NCMOUSEMOVE" }, { 0x00A1, "WM_NCLBUTTONDOWN" },
            { 0x0100, "WM_KEYDOWN" }, { 0x0101, "WM_KEYUP" }, { 0x0102, "WM_CHAR" }, { 0x0104, "WM_SYSKEYDOWN" },
            { 0x0105, "WM_SYSKEYUP" }, { 0x0111, "WM_COMMAND" }, { 0x0112, "WM_SYSCOMMAND" }, { 0x0113, "WM_TIMER" },
            { 0x0200, "WM_MOUSEMOVE" }, { 0x0201, "WM_LBUTTONDOWN" }, { 0x0202, "WM_LBUTTONUP" }, { 0x0203, "WM_LBUTTONDBLCLK" },
            { 0x0204, "WM_RBUTTONDOWN" }, { 0x0205, "WM_RBUTTONUP" }, { 0x0207, "WM_MBUTTONDOWN" }, { 0x0208, "WM_MBUTTONUP" },
            { 0x020A, "WM_MOUSEWHEEL" }, { 0x020E, "WM_MOUSEHWHEEL" }, { 0x0215, "WM_CAPTURECHANGED" },
            { 0x02A1, "WM_MOUSEHOVER" }, { 0x02A3, "WM_MOUSELEAVE" }, { 0x0281, "WM_IME_SETCONTEXT" },
            { 0x0282, "WM_IME_NOTIFY" }, { 0x0312, "WM_HOTKEY" }, { 0x0318, "WM_PRINTCLIENT" }, { 0x031A, "WM_THEMECHANGED" },
            { 0x0400, "WM_USER" },
        };

        /// <summary>The message's name; WM_USER+n and WM_APP+n for private ranges; else its number in hex.</summary>
        public static string Get(uint message)
        {
            // Worked examples: 0x0400 is in the table as WM_USER; 0x0401 gives WM_USER+1; 0x8005
            // gives WM_APP+5; 0xC123 gives registered 0xC123; 0x0030 gives 0x0030. A number above
            // 0xFFFF prints in hex with as many digits as it needs.
            if (_names.TryGetValue(message, out var name))
                return name;
            if (message >= 0xC000 && message <= 0xFFFF)
                return $"registered 0x{message:X4}";
            if (message >= 0x8000 && message < 0xC000)
                return $"WM_APP+{message - 0x8000}";
            // The strict lower bound leaves 0x0400 itself to the table entry.
            if (message > 0x0400 && message < 0x8000)
                return $"WM_USER+{message - 0x0400}";
            return $"0x{message:X4}";
        }
    }
}
