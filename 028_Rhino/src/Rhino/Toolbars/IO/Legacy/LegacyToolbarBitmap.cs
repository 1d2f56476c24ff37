/*
 * Stores the raster images of one legacy toolbar icon, one entry per pixel size. Entries are keyed
 * by the Size built from their width and height. They are added through AddIcon, looked up through
 * TryGet and enumerated in the dictionary's value order.
 */
using Eto.Drawing;
using System;
using System.Collections.Generic;


namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyToolbarBitmapSize
  {
    public Bitmap Image { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    /// <summary>
    /// Built anew from Width and Height on each read. Changing either after AddIcon leaves the
    /// entry stored under its old key.
    /// </summary>
    public Size Size => new Size(Width, Height);
    public int Index { get; set; }
    public override string ToString() => $@"{Index} : {Width}x{Height}";
  }

  internal class LegacyToolbarBitmap :
      ILegacyToolbarIcon, IEnumerable<LegacyToolbarBitmapSize>
  {
    public Guid Id { get; set; }

    public bool Modified { get; set; }

    private Dictionary<Size, LegacyToolbarBitmapSize> BitmapSizes { get; } = new Dictionary<Size, LegacyToolbarBitmapSize>();
    /// <summary>
    /// The first entry for a given width and height wins. A later entry with the same size is
    /// dropped and the call returns false.
    /// </summary>
    public bool AddIcon(LegacyToolbarBitmapSize size)
    {
      if (BitmapSizes.ContainsKey(size.Size))
        return false;
      BitmapSizes.Add(size.Size, size);
      return true;
    }

    /// <summary>
    /// Succeeds only when an entry exists for exactly that width and height; any other size returns
    /// false.
    /// </summary>
    public bool TryGet(Size size, out LegacyToolbarBitmapSize sz) => BitmapSizes.TryGetValue(size, out sz) && sz != null;
    public Guid SourceGuid { get; set; } = Guid.Empty;
    public System.Collections.Generic.IEnumerator<LegacyToolbarBitmapSize> GetEnumerator() => BitmapSizes.Values.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

}
