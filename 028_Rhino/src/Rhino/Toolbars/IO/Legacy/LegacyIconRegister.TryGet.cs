using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal partial class LegacyIconRegister
    {
        /// <summary>
        /// Looks the id up among the SVG icons, then the bitmaps; false when neither holds an icon
        /// of that id and type.
        /// </summary>
        public bool TryGet<TIcon>(Guid id, out TIcon icon) where TIcon : class, ILegacyToolbarIcon
        {
            if (Svgs.TryGetValue(id, out var svg) && svg is TIcon svgIcon)
            {
                icon = svgIcon;
                return true;
            }
            if (Bitmaps.TryGetValue(id, out var bitmap) && bitmap is TIcon bitmapIcon)
            {
                icon = bitmapIcon;
                return true;
            }
            icon = null;
            return false;
        }
    }
}
