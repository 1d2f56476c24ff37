/*
 * Gives preview images of Rhino model files from a single shared instance, caching one Image per
 * file name for the life of the process or until ClearCache. A file with no readable preview gets
 * a placeholder built once from an embedded icon on a near-white background. Any fully transparent
 * 32-bit preview has its alpha flipped so it shows up. A static helper also draws one image into
 * another, scaled to fill it and cropped around the center.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Rhino.FileIO;
using Rhino.UI;

namespace RhinoSplash
{
  //
  // Summary:
  //     Thumbnail Cache to Hold Possibly Missing Image Data
  sealed class ThumbnailCache
  {
    readonly static ThumbnailCache instance = new ThumbnailCache();
    Bitmap m_missing_thumbnail_image;
    readonly Dictionary<string, Image> m_cache = new Dictionary<string, Image>();

    private ThumbnailCache()
    {
      this.ThumbnailSize = new Size(200, 200);
    }

    public static ThumbnailCache Instance
    {
      get
      {
        return instance;
      }
    }

    public Bitmap MissingThumbnailImage
    {
      get
      {
        if (m_missing_thumbnail_image == null)
        {
          // The embedded icon is loaded at up to 256 pixels. If loading fails, the field stays
          // null and the load is tried again on the next access.
          var bitmap = DrawingUtilities.LoadBitmapWithScaleDown("RhinoSplash.Resources.RhinoDoc.ico", 256, GetType().Assembly);
          if (bitmap != null)
            m_missing_thumbnail_image = WhitishBackgroundBitmap(bitmap);
        }
        return m_missing_thumbnail_image;
      }
    }

    public Image GetThumbnail(string filename)
    {
      
      // Null, empty or whitespace-only names return null and are not cached.
      if (String.IsNullOrWhiteSpace(filename))
        return null;

      if (!m_cache.ContainsKey(filename))
      {
        Bitmap image = File3dm.ReadPreviewImage(filename);
        if (image == null)
          image = MissingThumbnailImage;

        // Both the preview and the placeholder pass through the transparency check before caching.
        // Later calls return the same Image instance.
        m_cache.Add(filename, CheckForCompletelyTransparent(image));
      }

      return m_cache[filename];
    }

    Bitmap CheckForCompletelyTransparent(Bitmap bitmap)
    {
      if (!IsCompletelyTransparent(bitmap))
        return bitmap;

      // Only reached when every pixel has alpha 0. Setting alpha to 255 minus 0, which is 255,
      // keeps each RGB value and makes the whole image opaque.
      for (int i = 0, height = bitmap.Height; i < height; ++i)
      {
        for (int j = 0, width = bitmap.Width; j < width; ++j)
        {
          var color = bitmap.GetPixel(j, i);
          bitmap.SetPixel(j, i, System.Drawing.Color.FromArgb(255 - color.A, color));
        }
      }
      return bitmap;
    }

    Bitmap WhitishBackgroundBitmap(Bitmap bitmap)
    {
      if (bitmap != null)
      {
        var width = bitmap.Width;
        var height = bitmap.Height;
        // This copies the bitmap at its own size. The fill and redraw below then paint it over a
        // solid (250, 250, 250) background.
        var whitishBackgroundBitmap = new Bitmap(bitmap, width, height);
        using (var gr = Graphics.FromImage(whitishBackgroundBitmap))
        {
          gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
          gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
          gr.SmoothingMode = SmoothingMode.HighQuality;

          var rect = new RectangleF(0, 0, width, height);
          gr.FillRectangle(new SolidBrush(Color.FromArgb(250, 250, 250)), rect);
          gr.DrawImage(bitmap, Rectangle.FromLTRB(0, 0, width, height));
          // The input bitmap is disposed and replaced by the new one, so the caller must use only
          // the returned bitmap.
          bitmap.Dispose();
          bitmap = whitishBackgroundBitmap;
        }
      }

      return bitmap;
    }

    bool IsCompletelyTransparent(Bitmap bitmap)
    {
      if (null == bitmap)
        return false;

      var pixelFormat = bitmap.PixelFormat;
      // Only the three 32-bit formats are scanned. Any other pixel format counts as not
      // transparent, and so does a bitmap with no pixels in a 32-bit format.
      switch (pixelFormat)
      {
        case PixelFormat.Format32bppRgb:
        case PixelFormat.Format32bppArgb:
        case PixelFormat.Format32bppPArgb:
          for (int i = 0, height = bitmap.Height; i < height; ++i)
          {
            for (int j = 0, width = bitmap.Width; j < width; ++j)
            {
              if (bitmap.GetPixel(j, i).A > 0)
                return false;
            }
          }
          return true;
      }
      return false;
    }

    public void ClearCache()
    {
      m_cache.Clear();
    }

    #region BestFitDrawing
    public static void DrawImageToImage(Image src, ref Image dest)
    {
      if (null == src || null == dest)
        return; // check for valid images

      // get graphics from existing image
      Graphics destGraphic = Graphics.FromImage(dest);
      GraphicsUnit gu = GraphicsUnit.World; // this gets units after rotation/translation etc
      RectangleF srcRect = src.GetBounds(ref gu); // get units and rect
      RectangleF destRect = dest.GetBounds(ref gu);

      if (srcRect.IsEmpty || destRect.IsEmpty)
        return; // no image? no go

      float srcAspect = srcRect.Width / srcRect.Height; // ratios used to determine new scale
      float destAspect = destRect.Width / destRect.Height;

      // determine a new scale (a smaller scale indicates more available space)
      float newScale;
      // newScale is source units per destination unit along the axis that fits. For a 400x200
      // source and a 200x200 destination, srcAspect 2 is greater than destAspect 1, so newScale =
      // 200/200 = 1.
      if (srcAspect > destAspect)
      {
        // target is narrower than source
        // height must be adjusted
        newScale = srcRect.Height / destRect.Height;
      }
      else
      {
        // target is wider or equal to source
        // width must be adjusted
        newScale = srcRect.Width / destRect.Width;
      }

      Size newSize = new Size();
      newSize.Width = (int)(destRect.Width * newScale);
      // In that example newSize is 200x200, so the source rectangle becomes (100, 0, 200, 200), a
      // center crop that fills the whole destination.
      newSize.Height = (int)(destRect.Height * newScale);

      // The destination is filled red first, so any area the draw leaves uncovered stays red.
      destGraphic.FillRectangle(new SolidBrush(Color.Red), destRect);

      // draw the existing source image into the scaled rectangle on the destination's graphic.
      RectangleF scaledSourceRect = new RectangleF(
        (src.Width - newSize.Width) / 2, // this statement centers the scaled image in the source rect
        (src.Height - newSize.Height) / 2,
        newSize.Width,
        newSize.Height);
      RectangleF sourceRect = new RectangleF(0, 0, dest.Width, dest.Height);
      // scale the source for the dest.
      destGraphic.DrawImage(src, sourceRect, scaledSourceRect, GraphicsUnit.Pixel);
      // A 2-pixel gray (120, 120, 120) frame is drawn over the destination bounds.
      destGraphic.DrawRectangle(new System.Drawing.Pen(new SolidBrush(System.Drawing.Color.FromArgb(120,120,120)),2), new System.Drawing.Rectangle( (int)destRect.X, (int)destRect.Y, (int)destRect.Width , (int)destRect.Height));
    }
    #endregion

    public Size ThumbnailSize { get; set; }
  }
}
