/*
 * Stores toolbar icons in two Id-keyed maps, one for bitmaps and one for SVG icons, and enumerates
 * them as one sequence with the SVGs first. Bitmaps that share an Id are merged rather than
 * rejected, while a repeated SVG Id is refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Toolbars.IO.Legacy
{
    internal partial class LegacyIconRegister : IEnumerable<ILegacyToolbarIcon>
    {
        Dictionary<Guid, LegacyToolbarBitmap> Bitmaps { get; } = new Dictionary<Guid, LegacyToolbarBitmap>();
        Dictionary<Guid, LegacyToolbarSvgIcon> Svgs { get; } = new Dictionary<Guid, LegacyToolbarSvgIcon>();

        /// <summary>
        /// Any other icon type, including null, matches no case and returns false.
        /// </summary>
        public bool TryAdd(ILegacyToolbarIcon icon)
        {
            switch (icon)
            {
                case LegacyToolbarBitmap bitmap:
                    // When TryGet finds a bitmap for this Id, that bitmap takes each size of the
                    // new one through AddIcon, so the bitmap case reports true either way.
                    if (TryGet<LegacyToolbarBitmap>(icon.Id, out LegacyToolbarBitmap existingBitmap))
                    {
                        foreach (LegacyToolbarBitmapSize size
                                in bitmap)
                            existingBitmap.AddIcon(size);
                    }
                    else Bitmaps.Add(bitmap.Id, bitmap);
                    return true;
                case LegacyToolbarSvgIcon svg:
                    if (Svgs.ContainsKey(svg.Id)) return false;
                    Svgs.Add(svg.Id, svg);
                    return true;
            }
            return false;
        }

        public bool TryGet(Guid id, out ILegacyToolbarIcon icon)
            => TryGet<ILegacyToolbarIcon>(id, out icon);

        public IEnumerator<ILegacyToolbarIcon> GetEnumerator()
        {
            var svgs = Svgs.Values.OfType<ILegacyToolbarIcon>();
            var bs   = Bitmaps.Values.OfType<ILegacyToolbarIcon>();
            return svgs.Union(bs).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
