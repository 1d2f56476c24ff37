using Rhino;
using Rhino.UI.XML;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

namespace Toolbars
{
  internal sealed class BitmapCollection : IDisposable
  {
    #region members

    private Size m_item_size;

    private const int BYTES_PER_PIXEL = 4;
    private const PixelFormat BITMAP_PIXEL_FORMAT = PixelFormat.Format32bppPArgb;

    //
    // Initially compute the bitmap from encoded string
    private String m_encoded_bitmap;
    // And then cache the m_full_bitmap on read/write operations
    // Once the m_full_bitmap is dirty after an operation, delete
    // the old encoded bitmap and only save the m_full_bitmap
    private Bitmap m_full_bitmap;
    Dictionary<Guid, BitmapItem> m_id_list = new Dictionary<Guid, BitmapItem>();

    private RuiFile m_parent_rui_file;

    #endregion

    #region constructors/destructors
    public BitmapCollection(RuiFile file, Size size)
    {
      m_parent_rui_file = file;
      m_item_size = size;
    }
    #endregion

    #region static accessors
    /// <summary>
    /// Returns the ItemSize for small buttons (16x16 pixels)
    /// </summary>
    public static Size SmallBitmapSize => new Size(16, 16);

    /// <summary>
    /// Returns the ItemSize for normal buttons (24x24 pixels)
    /// </summary>
    public static Size NormalBitmapSize => new Size(24, 24);

    /// <summary>
    /// Returns the ItemSize for large buttons (32x32 pixels)
    /// </summary>
    public static Size LargeBitmapSize => new Size(32, 32);

    #endregion

    #region private accessors
    //
    // Get the size for a single item/button
    private Size ItemSize => m_item_size;

    // Get the original full bitmap
    private Bitmap FullBitmap
    {
      set
      {
        // Expected the new bitmap to be a combined button image.
        m_full_bitmap?.Dispose();

        // reset encoded bitmap string.
        m_encoded_bitmap = null;

        m_full_bitmap = value;
      }
      get
      {
        // If the current image is null but the encoded_bitmap is there
        // rebuild it from the base64-encoded string
        if (m_full_bitmap == null && m_encoded_bitmap != null)
        {
          try
          {
            var bytes = Convert.FromBase64String(m_encoded_bitmap);
            if (bytes.Length > 0)
            {
              // use System.IO.Stream as carrier to build bitmap
              m_full_bitmap = new Bitmap(new MemoryStream(bytes));
            }
          }
          catch (Exception ex)
          {
            Rhino.Runtime.HostUtils.ExceptionReport(ex);
          }
          finally
          {
            // make sure to reset encoded bitmap string
            m_encoded_bitmap = null;
          }
        }

        return m_full_bitmap;
      }
    }
    #endregion

    #region item_list method

    //
    // Add a bitmap item with the specified GUID
    //
    public Guid AddItem(Bitmap bmp)
    {
      var guid = Guid.NewGuid();

      return InternalAddItem(guid, bmp) ? guid : Guid.Empty;
    }


    #endregion

    #region bitmap methods
    /// <summary>
    /// When this size is missing or fully transparent, the other two sizes are tried in turn, and
    /// the first non-transparent one is scaled to this item size. A Large collection tries Medium
    /// and then Small. A Small collection tries Medium and then Large. Any other size tries Large
    /// and then Small.
    /// </summary>
    public Bitmap ExtractBitmap(Guid guid)
    {
      bool transparent;
      Bitmap bitmap = ExtractBitmap(guid, out transparent);

      if (bitmap == null || transparent)
      {
        var iconSize = BitmapCollections.CollectionImageSize.Large;
        var iconSize2 = BitmapCollections.CollectionImageSize.Small;
        if (ItemSize == BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Large))
        {
          iconSize = BitmapCollections.CollectionImageSize.Medium;
        }
        else if (ItemSize == BitmapCollections.BitmapSize(BitmapCollections.CollectionImageSize.Small))
        {
          iconSize = BitmapCollections.CollectionImageSize.Medium;
          iconSize2 = BitmapCollections.CollectionImageSize.Large;
        }

        var bmp = m_parent_rui_file.Bitmaps.GetBitmapCollection(iconSize)
          .ExtractBitmap(guid, out transparent);
        if (bmp == null || transparent)
        {
          bmp?.Dispose();
          bmp = m_parent_rui_file.Bitmaps.GetBitmapCollection(iconSize2)
            .ExtractBitmap(guid, out transparent);
        }

        if (bmp != null && !transparent)
        {
          // There is no local image, so a blank one is created at this item size. The strip's own
          // pixel format is used when a strip exists.
          if (bitmap == null)
          {
            var format = FullBitmap == null ? BITMAP_PIXEL_FORMAT : FullBitmap.PixelFormat;
            bitmap = new Bitmap(ItemSize.Width, ItemSize.Height, format);
          }

          using (var g = Graphics.FromImage(bitmap))
          {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // SourceCopy together with the clear makes sure nothing from a transparent local image
            // shows through the scaled fallback.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.Clear(Color.Transparent);
            var src = Rectangle.FromLTRB(0, 0, bmp.Width, bmp.Height);
            var dest = Rectangle.FromLTRB(0, 0, bitmap.Width, bitmap.Height);
            g.DrawImage(bmp, dest, src, GraphicsUnit.Pixel);
          }
        }

        bmp?.Dispose();
      }

      return bitmap;
    }

    /// <summary>
    /// Copies one item out of the combined strip. Both bitmaps are assumed to be 4 bytes per pixel,
    /// which holds for the premultiplied ARGB format this class creates. Returns null for an empty
    /// guid, an unknown guid, an index outside the grid, or no strip at all.
    /// </summary>
    private unsafe Bitmap ExtractBitmap(Guid guid, out bool allBitsAreTransparent)
    {
      allBitsAreTransparent = true;

      if (guid == Guid.Empty)
      {
        return null;
      }

      if (!m_id_list.TryGetValue(guid, out var item) || item.m_index < 0 ||
        item.m_index >= CountFromBitmapSize)
      {
        return null;
      }

      if (FullBitmap == null)
      {
        return null;
      }

      var bitmap = new Bitmap(ItemSize.Width, ItemSize.Height, FullBitmap.PixelFormat);
      var srcData = FullBitmap.LockBits(new Rectangle(0, 0, FullBitmap.Width, FullBitmap.Height),
        ImageLockMode.ReadWrite, FullBitmap.PixelFormat);
      var destData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
        ImageLockMode.ReadWrite, bitmap.PixelFormat);

      if (srcData != null && destData != null)
      {
        var srcScan0 = (byte*)srcData.Scan0.ToPointer();
        var destScan0 = (byte*)destData.Scan0.ToPointer();
        // Items are laid out row-major in a grid whose column count is FullBitmap.Width /
        // ItemSize.Width. For example, with a 240-pixel-wide strip of 24x24 items there are 10
        // columns, so index 23 is at row 2, column 3, and its pixels start at x = 72, y = 48.
        var srcRow = item.m_index / (FullBitmap.Width / ItemSize.Width);
        var srcCol = item.m_index - (srcRow * (FullBitmap.Width / ItemSize.Width));
        var srcX = srcCol * ItemSize.Width;
        var srcY = srcRow * ItemSize.Height;

        for (var y = 0; y < bitmap.Height; y++)
        {
          var srcLine = (srcY + y) * srcData.Stride;
          var destLine = y * destData.Stride;
          for (var x = 0; x < bitmap.Width; x++)
          {
            // Despite the names, this offset points into the destination item bitmap and the next
            // one points into the source strip. The copy is correct as long as the two stay paired
            // this way.
            var srcBitsPerPixel = destLine + (x * BYTES_PER_PIXEL);
            var destBitsPerPixel = srcLine + ((srcX + x) * BYTES_PER_PIXEL);
            destScan0[srcBitsPerPixel + 0] = srcScan0[destBitsPerPixel + 0]; // B
            destScan0[srcBitsPerPixel + 1] = srcScan0[destBitsPerPixel + 1]; // G
            destScan0[srcBitsPerPixel + 2] = srcScan0[destBitsPerPixel + 2]; // R

            var alpha = srcScan0[destBitsPerPixel + 3];
            destScan0[srcBitsPerPixel + 3] = alpha;
            // This stays true only if every pixel has alpha 0. A slot that was never drawn into
            // reads as fully transparent, and the public ExtractBitmap treats that as missing.
            allBitsAreTransparent = allBitsAreTransparent && alpha == 0;
          }
        }
      }

      if (srcData != null)
      {
        FullBitmap.UnlockBits(srcData);
      }

      if (destData != null)
      {
        bitmap.UnlockBits(destData);
      }

      return bitmap;
    }

    /// <summary>
    /// Returns the number of items.
    /// </summary>
    public int IdCount => m_id_list.Count;

    /// <summary>
    /// Returns true if this collection contains a bitmap
    /// assigned to guid.
    /// </summary>
    public bool Exists(Guid guid)
    {
      return guid != Guid.Empty && m_id_list.ContainsKey(guid);
    }

    //
    // Gets a cached extracted bitmap, or extracts into the cache
    // then returns the cached extracted bitmap if one exists.
    public Bitmap CachedExtractedBitmap(Guid guid)
    {
      if (Guid.Empty == guid)
      {
        return null;
      }

      var bitmap = VectorIconCollection.GetCachedBitmapForId(guid, ItemSize);
      if (bitmap != null)
      {
        return bitmap;
      }

      if (m_id_list.TryGetValue(guid, out var item))
      {
        if (item.m_bitmap == null)
        {
          item.m_bitmap = ExtractBitmap(guid);
          if (item.m_bitmap != null)
          {
            m_id_list[guid] = item;
          }
        }
        return item.m_bitmap;
      }
      return null;
    }

    //
    // Delete the bitmap and shift all of the bitmaps positioned
    // to the right of it one position to the left.
    public void DeleteItem(Guid guid)
    {
      if (!m_id_list.TryGetValue(guid, out var item) || item.m_index < 0)
      {
        return;
      }

      var bitmapCount = CountFromBitmapSize;
      if (FullBitmap == null || item.m_index >= bitmapCount)
      {
        return;
      }

      Bitmap oldFullBitmap = null;
      Dictionary<Guid, BitmapItem> oldIdList = null;
      try
      {
        // Create a backup and copy the existing object
        // to the oldFullBitmap
        oldFullBitmap = (Bitmap)FullBitmap.Clone();
        // Snapshots of the strip and the id map let the catch block undo a half-finished shift.
        oldIdList = new Dictionary<Guid, BitmapItem>(m_id_list);

        //
        // The main idea is to overwrite the deleted
        // bitmap with the following one, and next one
        // etc. Shift everything to bring it together..
        //
        var data = FullBitmap.LockBits(new Rectangle(0, 0, FullBitmap.Width, FullBitmap.Height),
            ImageLockMode.ReadWrite, FullBitmap.PixelFormat);
        // This assumes the stride equals width times 4 with no row padding, which holds for 32-bit
        // pixels.
        var length = data.Width * data.Height * BYTES_PER_PIXEL;
        var bytes = new byte[length];
        System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, length);

        // Each later item is moved one slot to the left, working from the left so that no source
        // slot is overwritten before it has been read. The bound m_id_list.Count stops the loop
        // after the last used slot, because indices run from 0 to Count-1 while the deleted guid
        // is still in the list.
        for (var i = item.m_index + 1; i < bitmapCount && i <= m_id_list.Count; i++)
        {
          var iRow = i / (FullBitmap.Width / ItemSize.Width);
          var iCol = i - (iRow * (FullBitmap.Width / ItemSize.Width));
          var last_iRow = (i - 1) / (FullBitmap.Width / ItemSize.Width);
          var last_iCol = (i - 1) - (last_iRow * (FullBitmap.Width / ItemSize.Width));
          var offsetItemRow = FullBitmap.Width * BYTES_PER_PIXEL;
          for (var dy = 0; dy < ItemSize.Height; dy++)
          {
            var currentBitmapRow = ((iRow * ItemSize.Height) + dy) * offsetItemRow;
            var lastBitmapRow = ((last_iRow * ItemSize.Height) + dy) * offsetItemRow;
            for (var dx = 0; dx < ItemSize.Width; dx++)
            {
              var source = currentBitmapRow + ((iCol * ItemSize.Width) + dx) * BYTES_PER_PIXEL;
              var dest = lastBitmapRow + ((last_iCol * ItemSize.Width) + dx) * BYTES_PER_PIXEL;
              bytes[dest + 0] = bytes[source + 0];
              bytes[dest + 1] = bytes[source + 1];
              bytes[dest + 2] = bytes[source + 2];
              bytes[dest + 3] = bytes[source + 3];
            }
          }
        }

        System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, length);
        FullBitmap.UnlockBits(data);

        //
        // The idea is to rebuild the full list of items, including removing the deleted item,
        // while updating all of the indices later in the list.
        //
        m_id_list.Remove(guid);
        var guids = new Guid[m_id_list.Count];
        m_id_list.Keys.CopyTo(guids, 0);
        var items = new BitmapItem[m_id_list.Count];
        m_id_list.Values.CopyTo(items, 0);
        // Only items placed after the deleted one move down by one, so the indices stay contiguous
        // and match the slots that were shifted in the strip.
        for (var i = 0; i < items.Length; i++)
        {
          if (items[i].m_index > item.m_index)
          {
            m_id_list[guids[i]] = new BitmapItem(items[i].m_index - 1, items[i].m_bitmap);
          }
        }
      }
      catch (Exception ex)
      {
        Rhino.Runtime.HostUtils.ExceptionReport(ex);

        //
        // Delete apparently failed...need to restore the collection
        // back the way it was.
        //
        if (oldFullBitmap != null)
        {
          // The FullBitmap setter already disposes the old strip, so this Dispose runs a second
          // time on the same object before the backup is installed.
          FullBitmap.Dispose();
          FullBitmap = oldFullBitmap;
        }

        if (oldIdList != null)
        {
          m_id_list.Clear();
          foreach (var el in oldIdList)
          {
            m_id_list.Add(el.Key, el.Value);
          }
        }

        return;
      }

      if (oldFullBitmap != null)
      {
        oldFullBitmap.Dispose();
      }

      if (oldIdList != null)
      {
        oldIdList.Clear();
      }
    }

    public event Action<BitmapCollection, Guid> OnSetItemBitmap;

    public bool SetItemBitmap(Guid guid, Bitmap bmp)
    {
      //
      // Look in the ID list to locate an item from the input guid
      //
      if (Guid.Empty == guid)
      {
        return false;
      }

      if (!m_id_list.TryGetValue(guid, out var item))
      {
        return false;
      }

      // The cached extracted copy is dropped before anything else, so a later
      // CachedExtractedBitmap extracts the new pixels again.
      if (item.m_bitmap != null)
      {
        m_id_list[guid] = new BitmapItem(item.m_index, null);
      }

      if (bmp == null)
      {
        // This throws only after the cache entry has been cleared. A null bmp still invalidates
        // the cache.
        throw new ArgumentNullException("bmp");
      }

      if (FullBitmap == null || item.m_index < 0 || item.m_index >= CountFromBitmapSize)
      {
        return false;
      }

      var g = Graphics.FromImage(FullBitmap);
      var iRow = item.m_index / (FullBitmap.Width / ItemSize.Width);
      var iCol = item.m_index - (iRow * (FullBitmap.Width / ItemSize.Width));
      g.InterpolationMode = InterpolationMode.HighQualityBicubic;
      g.CompositingMode = CompositingMode.SourceCopy;
      var dest = new Rectangle(iCol * ItemSize.Width, iRow * ItemSize.Height, ItemSize.Width, ItemSize.Height);
      // An exact-size image is copied 1:1. Any other size is scaled, and TileFlipXY keeps the
      // bicubic filter from pulling transparent or wrapped pixels in at the edges.
      if (bmp.Size == ItemSize)
      {
        g.DrawImage(bmp, dest, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
      }
      else
      {
        try
        {
          using (var ia = new ImageAttributes())
          {
            ia.SetWrapMode(WrapMode.TileFlipXY);
            var rect = new[]
            {
                new Point(dest.Left, dest.Top),
                new Point(dest.Right, dest.Top),
                new Point(dest.Left, dest.Bottom),
            };
            g.DrawImage(bmp, rect, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel, ia);
          }
        }
        catch (Exception ex)
        {
          Rhino.Runtime.HostUtils.ExceptionReport(ex);
        }
      }

      g.Dispose();

      // Clears the parent's caches and notifies listeners only after the strip itself has been
      // updated.
      m_parent_rui_file?.Bitmaps.ClearCachedBitmap(guid);

      // Invoke the action
      OnSetItemBitmap?.Invoke(this, guid);

      return true;
    }

    public bool DrawItem(Graphics g, Point ptDestination, Guid guid)
    {
      try
      {
        if (!m_id_list.TryGetValue(guid, out var item) || item.m_index < 0)
        {
          return false;
        }

        // save the graphics states and instead use sourceOver    
        var saveCompositingMode = g.CompositingMode;
        var saveInterpolationMode = g.InterpolationMode;
        g.CompositingMode = CompositingMode.SourceOver;
        // Nearest-neighbour keeps icons crisp at 100% DPI scale. Any other scale uses the smoother
        // filter because the icon is resized to ItemSize.Width times DpiScale.
        g.InterpolationMode = RhInteropServices.DpiScaleIsOne ? InterpolationMode.NearestNeighbor : InterpolationMode.High;

        // A cached or vector bitmap is preferred. The strip is drawn directly only when no
        // extracted bitmap is available.
        var vectorIconBmp = CachedExtractedBitmap(guid);

        if (vectorIconBmp != null)
        {
          if (RhInteropServices.DpiScaleIsOne)
          {
            g.DrawImageUnscaled(vectorIconBmp, ptDestination);
          }
          else
          {
            var itemSize = (int)(ItemSize.Width * RhInteropServices.DpiScale);
            g.DrawImage(vectorIconBmp, ptDestination.X, ptDestination.Y, itemSize, itemSize);
          }
        }
        else if (FullBitmap != null)
        {
          //
          // Assume all bitmaps are fixed size and arranged in a fixed
          // set of rows, columns.
          //
          var iRow = item.m_index / (FullBitmap.Width / ItemSize.Width);
          var iCol = item.m_index - (iRow * (FullBitmap.Width / ItemSize.Width));
          g.DrawImage(FullBitmap, ptDestination.X, ptDestination.Y,
              new Rectangle(iCol * ItemSize.Width, iRow * ItemSize.Height, ItemSize.Width, ItemSize.Height),
              GraphicsUnit.Pixel);
        }
        // The graphics state is restored only on the success path. If an exception is thrown, the
        // caller's Graphics keeps SourceOver and the changed interpolation.
        g.InterpolationMode = saveInterpolationMode;
        g.CompositingMode = saveCompositingMode;
        return true;
      }
      catch (Exception ex)
      {
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
      }

      return false;
    }

    public bool DrawItem(Graphics g, Rectangle rDestination, Guid guid)
    {
      //
      // Caller must ensure the specified rectangle is same
      // size as the bitmap item - no resizing is performed
      // during this method.
      //
      if (FullBitmap == null || !m_id_list.TryGetValue(guid, out var item) || item.m_index < 0)
      {
        return false;
      }

      //
      // Assume all bitmaps are fixed size and arranged in a fixed
      // set of rows, columns.
      //
      var iRow = item.m_index / (FullBitmap.Width / ItemSize.Width);
      var iCol = item.m_index - (iRow * (FullBitmap.Width / ItemSize.Width));
      // save the graphics states and instead use sourceOver    
      var saveCompositingMode = g.CompositingMode;
      g.CompositingMode = CompositingMode.SourceOver;
      g.DrawImage(FullBitmap, rDestination,
          new Rectangle(iCol * ItemSize.Width, iRow * ItemSize.Height, ItemSize.Width, ItemSize.Height),
          GraphicsUnit.Pixel);
      g.CompositingMode = saveCompositingMode;
      return true;
    }

    //
    // Returns the number of items this collection can hold
    // based upon the current full bitmap
    private int CountFromBitmapSize
    {
      get
      {
        if (FullBitmap == null)
        {
          return 0;
        }

        return (FullBitmap.Width / ItemSize.Width) * (FullBitmap.Height / ItemSize.Height);
      }
    }

    //
    // Exports all bitmaps into the specified filename
    public bool ExportToPngFile(string filename)
    {
      if (string.IsNullOrEmpty(filename) || FullBitmap == null)
      {
        return false;
      }

      try
      {
        if (System.IO.File.Exists(filename))
        {
          System.IO.File.Delete(filename);
        }

        FullBitmap.Save(filename, ImageFormat.Png);
      }
      catch
      {
        return false;
      }

      return true;
    }

    private const int GROW_SIZE = 250;

    //
    // Append extra bitmap items to the collection
    public bool InternalAppendBlankItems(int iGrowBy)
    {
      if (FullBitmap == null)
      {
        //
        // Build a new bitmap large enough to support all requested items.  If
        // not enough items are requested just add a bunch of items.
        //
        var w = Math.Min(iGrowBy, GROW_SIZE) * ItemSize.Width;
        var h = ItemSize.Height;
        if (iGrowBy > GROW_SIZE)
        {
          var rows = iGrowBy / GROW_SIZE;
          if (rows * GROW_SIZE < iGrowBy)
          {
            rows++;
          }

          h *= rows;
        }

        FullBitmap = new Bitmap(w, h, BITMAP_PIXEL_FORMAT);
      }
      else if (m_id_list.Count + iGrowBy > CountFromBitmapSize)
      {
        //
        // We need to copy the existing set of bitmaps into a bitmap that is
        // large enough for all the existing and new bitmaps.
        //
        var w = FullBitmap.Width;
        var h = ItemSize.Height;
        // The existing column count is kept so that old indices land in the same row and column.
        // Only the height grows. For example, with 250 columns, 250 items and 1 more needed, the
        // strip becomes 2 rows tall.
        var supp = FullBitmap.Width / ItemSize.Width;
        if (m_id_list.Count + iGrowBy > supp)
        {
          var rows = (m_id_list.Count + iGrowBy) / supp;
          if (rows * supp < m_id_list.Count + iGrowBy)
          {
            rows++;
          }

          h *= rows;
        }

        Bitmap bitmap;
        try
        {
          bitmap = new Bitmap(w, h, BITMAP_PIXEL_FORMAT);

          var g = Graphics.FromImage(bitmap);

          // Fill the bitmap with gray in transparent regions...

          g.Clear(Color.Gray);

          // To try to ensure that the remaining space is
          // "transparent" we should try to ensure that's the
          // bitmap format...

          // Clear the bitmap to have a transparent image...

          g.Clear(Color.Transparent);

          g.InterpolationMode = InterpolationMode.High;
          // SourceCopy copies the old pixels exactly, alpha included, into the top-left of the
          // larger transparent strip.
          g.CompositingMode = CompositingMode.SourceCopy;

          var rDest = new Rectangle(0, 0, FullBitmap.Width, FullBitmap.Height);
          g.DrawImage(FullBitmap, rDest, rDest, GraphicsUnit.Pixel);

          FullBitmap.Dispose();
          // Assigning null through the setter disposes the strip a second time and also drops any
          // pending encoded string.
          FullBitmap = null;
          g.Dispose();
        }
        catch (Exception ex)
        {
          Rhino.Runtime.HostUtils.ExceptionReport(ex);
          return false;
        }
        FullBitmap = bitmap;
      }

      return true;
    }

    /// <summary>
    /// This method does no checking for valid parameters.
    /// </summary>
    /// <param name="guid">Must be a unique identifier not already used in 
    /// this collection.</param>
    public bool InternalAddItem(Guid guid, Bitmap bmp)
    {
      // The new item always takes the next index, Count, so this relies on the indices being
      // exactly 0 to Count-1. A guid that is already present makes Add throw after the strip has
      // grown.
      if (InternalAppendBlankItems(1))
      {
        // note - the list starts with no bitmaps and grows one at a time,
        // so this method can cheaply find the next available bitmap slot.

        m_id_list.Add(guid, new BitmapItem(m_id_list.Count));

        SetItemBitmap(guid, bmp);

        return true;
      }
      return false;
    }
    #endregion

    #region read/write methods
    public void Parse(XmlNode node)
    {
      foreach (XmlNode child in node)
      {
        ParseItems(child);
      }
    }

    private const String NODE_BITMAPITEM = "bitmap_item";
    private const string NODE_BITMAP = "bitmap";

    private void ParseItems(XmlNode node)
    {
      switch (node.Name)
      {
        case NODE_BITMAPITEM:
          if (Rhino.UI.XML.StringParse.TryGetAttributeGuid(node, "guid", out var guid))
          {
            // When the index attribute is missing, the item is appended after those parsed so far.
            // Indices read from the file are kept as given and are not checked against the strip.
            var index = m_id_list.Count; // default will cause item to be added to end of the list
            Rhino.UI.XML.StringParse.GetNodeAttributeInt(node, "index", ref index);
            m_id_list.Add(guid, new BitmapItem(index));
          }
          break;

        case NODE_BITMAP:
          // read item size
          var width = ItemSize.Width;
          var height = ItemSize.Height;
          Rhino.UI.XML.StringParse.GetNodeAttributeInt(node, "item_width", ref width);
          Rhino.UI.XML.StringParse.GetNodeAttributeInt(node, "item_height", ref height);
          // A strip whose stored item size differs from this collection's size is rejected
          // outright, because the slot arithmetic would not line up.
          if ((width != ItemSize.Width) || height != ItemSize.Height)
          {
            throw new ApplicationException("invalid bitmap size");
          }

          // Only the encoded text is kept here. Decoding is deferred to the first FullBitmap read,
          // which reports failures and clears the string either way.
          m_encoded_bitmap = node.InnerText;
          break;
      }
    }

    public void Write(XmlWriter writer, String elementName, int fileMajorVersion)
    {
      writer.WriteStartElement(elementName);

      writer.WriteAttributeString("item_width", m_item_size.Width.ToString());
      writer.WriteAttributeString("item_height", m_item_size.Height.ToString());

      var addedGuids = new List<Guid>();
      // Files older than major version 5 receive the vector icons rasterised into this strip.
      // Guids that were newly added for this purpose are removed from the id map after the item
      // list is written, but their pixels stay in the saved strip and it keeps its larger size.
      if (fileMajorVersion < 5)
      {
        //migrate from header-stored vector icons to images in collection
        if (m_parent_rui_file?.Icons != null)
        {
          foreach (var kv in m_parent_rui_file.Icons.Icons)
          {
            var icon = kv.Value;
            var icon_bmp = Rhino.UI.ImageResources.CreateBitmap(icon.ResourceId, this.m_item_size.Width,
              this.m_item_size.Height, false);
            if (null == icon_bmp && !string.IsNullOrWhiteSpace(icon.SvgString))
            {
              icon_bmp = Rhino.UI.DrawingUtilities.BitmapFromSvg(icon.SvgString, m_item_size.Width, m_item_size.Height, false);
            }

            if (null == icon_bmp && !string.IsNullOrWhiteSpace(icon.SvgDarkString))
            {
              icon_bmp = Rhino.UI.DrawingUtilities.BitmapFromSvg(icon.SvgDarkString, m_item_size.Width, m_item_size.Height, false);
            }

            if (icon_bmp != null)
            {
              if (m_id_list.ContainsKey(kv.Key))
              {
                SetItemBitmap(kv.Key, icon_bmp);
              }
              else if (InternalAddItem(kv.Key, icon_bmp))
              {
                addedGuids.Add(kv.Key);
              }

              // SetItemBitmap draws a copy into the strip and does not keep icon_bmp, so it can be
              // disposed here.
              icon_bmp.Dispose();
            }
          }
        }
      }

      // write out all bitmap items
      foreach (var idPosition in m_id_list)
      {
        writer.WriteStartElement(NODE_BITMAPITEM);
        writer.WriteAttributeString("guid", idPosition.Key.ToString());
        writer.WriteAttributeString("index", idPosition.Value.m_index.ToString());
        writer.WriteEndElement();
      }

      foreach (var removeGuid in addedGuids)
      {
        var item = m_id_list[removeGuid];
        m_id_list.Remove(removeGuid);

        item.m_bitmap?.Dispose();
      }

      writer.WriteStartElement(NODE_BITMAP);
      if (FullBitmap != null)
      {
        try
        {
          using (var stream = new MemoryStream())
          {
            FullBitmap.Save(stream, ImageFormat.Png);
            // Converting to Base64String and checking if it's an empty string or not
            var arr = stream.ToArray();
            // The encoded strip is written with line breaks. An empty PNG stream results in an
            // empty bitmap element.
            if (arr != null && arr.Length > 0)
              writer.WriteString(Convert.ToBase64String(arr, Base64FormattingOptions.InsertLineBreaks));
          }
        }
        catch (Exception ex)
        {

          Rhino.Runtime.HostUtils.ExceptionReport(ex);
        }
      }

      writer.WriteEndElement();

      writer.WriteEndElement();
    }
    #endregion

    #region IDisposable Support
    public void Dispose()
    {
      if (m_id_list != null)
      {
        m_id_list.Clear();
      }
      m_id_list = null;

      if (m_full_bitmap != null)
      {
        m_full_bitmap.Dispose();
      }
      m_full_bitmap = null;

      m_parent_rui_file = null;
    }

    public BitmapCollection Clone()
    {
      var bc = new BitmapCollection(m_parent_rui_file, m_item_size);

      // Copy over the ID list, including
      // all of the empty ID list slots.
      bc.m_id_list.Clear();

      foreach (var id in m_id_list)
      {
        bc.m_id_list.Add(id.Key, id.Value);
      }

      // The constructor never sets m_full_bitmap, so the new collection only receives a pixel copy
      // of the strip. Cached item bitmaps in the copied entries are shared with this collection,
      // not copied.
      if (bc.m_full_bitmap != null)
      {
        bc.m_full_bitmap.Dispose();
      }

      bc.FullBitmap = null;

      if (FullBitmap != null)
      {
        bc.FullBitmap = FullBitmap.Clone(
            new Rectangle(0, 0, FullBitmap.Width, FullBitmap.Height),
            FullBitmap.PixelFormat);
      }
      return bc;
    }
    #endregion

    public void ClearIdList()
    {
      m_id_list.Clear();
    }

    /// <summary>
    /// This adds only an index, with no pixels. The caller must ensure the strip is large enough
    /// and that the id is new.
    /// </summary>
    public void AddBlankItem(Guid id)
    {
      m_id_list.Add(id, new BitmapItem(m_id_list.Count));
    }
  }

  /// <summary>
  /// This is a value type, so changing m_bitmap on a copy taken from the dictionary has no effect
  /// until the copy is written back into the dictionary.
  /// </summary>
  internal struct BitmapItem
  {
    public readonly int m_index;
    public Bitmap m_bitmap;

    public BitmapItem(int index)
    {
      m_index = index;
      m_bitmap = null;
    }

    public BitmapItem(int index, Bitmap bitmap)
    {
      m_index = index;
      m_bitmap = bitmap;
    }
  }
}
