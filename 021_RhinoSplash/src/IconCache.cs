using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace RhinoSplash
{
    /// <summary>
    /// Uses P/Invoke to resolve system icons for files based on their extension
    /// </summary>
    internal class IconCache
    {
        /// <summary>
        /// Keyed by upper-case extension, so "a.3dm" and "b.3DM" share one image. Entries are never
        /// removed.
        /// </summary>
        readonly Dictionary<string, Image> m_icons_small = new Dictionary<string, Image>();
        readonly Dictionary<string, Image> m_icons_large = new Dictionary<string, Image>();

        public enum IconSize
        {
            Large = 0,
            Small = 1
        }

        #region Public methods

        /// <summary>
        /// Every call with the same extension and size returns the same Image instance, shared by
        /// all callers.
        /// </summary>
        public Image IconFromFilename(string filename, IconSize size)
        {
            if (string.IsNullOrEmpty(filename))
                return null;

            Dictionary<string, Image> icons;

            if (size == IconSize.Large)
                icons = m_icons_large;
            else if (size == IconSize.Small)
                icons = m_icons_small;
            else
                throw new Exception("Icon size not supported");

            var extension = Path.GetExtension(filename);

            // Names without an extension, such as "README", return null instead of an icon.
            if (string.IsNullOrWhiteSpace(extension))
                return null;

            extension = extension.ToUpperInvariant();

            if (!icons.ContainsKey(extension))
            {
                var fileIcon = GetFileIcon(filename, size, false);
                icons.Add(extension, fileIcon.ToBitmap());
            }

            return icons[extension];
        }

        #endregion

        /// <summary>
        /// USEFILEATTRIBUTES with FILE_ATTRIBUTE_NORMAL makes the shell choose the icon from the
        /// name alone, so the file need not exist.
        /// </summary>
        static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            var shfi = new Shell32.SHFILEINFO();

            var flags = 
                Shell32.SHGFI_ICON | 
                Shell32.SHGFI_USEFILEATTRIBUTES;

            if (linkOverlay)
                flags += Shell32.SHGFI_LINKOVERLAY;

            /* Check the size specified for return. */
            if (IconSize.Small == size)
                flags += Shell32.SHGFI_SMALLICON; // include the small icon flag
            else
                flags += Shell32.SHGFI_LARGEICON; // include the large icon flag

            Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), (uint)flags);

            // Copy (clone) the returned icon to a new object, thus allowing us to clean-up properly
            var icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            UnsafeNativeMethods.DestroyIcon(shfi.hIcon); // Cleanup

            return icon;
        }
    }
}
