/*
 * Builds a light and a dark preview bitmap for one toolbar icon id, along with the matching SVG
 * text, resource id and display name. The constructor tries sources in order and stops at the
 * first that yields a light bitmap: the file's vector icon rendered through its resource id, that
 * icon's own SVG strings, the icon id as an image resource, the file's stored bitmaps, and finally
 * a transparent blank. DarkMode records whether the dark art is separate, identical to the light
 * art, or left to automatic conversion. SvgIconString picks SVG text for a theme with light
 * fallbacks, and Dispose releases both bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Rhino.UI;
using RhinoWindows.Forms;

namespace Toolbars
{
    /// <summary>
    /// Provides access to Bitmap information given an id.
    /// </summary>
  class BitmapPreview : IDisposable
  {
    #region Members

    /// <summary>
    /// Set only by the constructor; it stays AutoConvert unless a source shows separate or
    /// identical dark art.
    /// </summary>
    public DarkModeOption DarkMode { get; } = DarkModeOption.AutoConvert;
    public enum DarkModeOption
    {
      AutoConvert = 0,
      UseSame = 1,
      SpeifyDark = 2
    }

    /// <summary>
    /// Non-empty only when a bitmap was built from the image resource table.
    /// </summary>
    public System.Guid ResourceId { get; } = System.Guid.Empty;
    private Bitmap _lightBitmap = null;
    private Bitmap _darkBitmap = null;
    public Bitmap LightBitmap
    {
      get { return _lightBitmap; }
    }
    public Bitmap DarkBitmap
    {
      get { return _darkBitmap; }
    }
    // Return the preferred Api for svg use cases. This method also addresses an incorrect icon issue with groups.
    public string SvgIconString(bool darkMode)
    {
      if (Icon == null) return null;
      string svgStr;
      if (darkMode)
        svgStr = Icon.SvgDarkString;
      else
        svgStr = Icon.SvgString;

      // Blank dark SVG falls back to the light SVG before the resource table is consulted.
      if (darkMode && string.IsNullOrWhiteSpace(svgStr))
      {
        svgStr = Icon.SvgString;
      }

      if (!(string.IsNullOrWhiteSpace(svgStr)))
      {
        return svgStr;
      }
      // Fallback to the icon table
      svgStr = ImageResources.SvgFromResourceId(Icon.ResourceId, darkMode);
      // Dark lookups in the resource table likewise fall back to the light entry.
      if (darkMode && string.IsNullOrWhiteSpace(svgStr))
      {
        svgStr = ImageResources.SvgFromResourceId(Icon.ResourceId, false);
      }
      return svgStr;
    }
    private VectorIcon _vectorIcon = null;
    public VectorIcon Icon
    {
      get { return _vectorIcon; }
    }
    public string SvgLight { get; }
    public string SvgDark { get; }
    public string ResourceName { get; }
    #endregion
    #region Ctor

    public BitmapPreview(RuiFile file, System.Guid iconId, System.Drawing.Size sizeInPixels)
    {
      // An empty id skips every lookup and goes straight to the blank bitmaps.
      if (iconId != Guid.Empty)
      {
        // This code will not be hit on some add-in toolbar items.
        file.Icons.TryGet(iconId, out _vectorIcon);
        // A vector icon that is not in the file leaves this null, and the id is then tried
        // directly as a resource at the next step.
        if (_vectorIcon != null)
        {
          // Provisional name; it is replaced from the SVG resource when one is found, and any
          // blank result is filled in at the end of the constructor.
          ResourceName = _vectorIcon.ResourceName;
          _lightBitmap = ImageResources.CreateBitmap(_vectorIcon.ResourceId, sizeInPixels.Width, sizeInPixels.Height, false);
          if (_lightBitmap != null)
          {
            // Use the Icon table's light bitmap as a preference, looking in light table first.
            // The call can return null but presumably for dark mode icons.
            SvgLight = ImageResources.SvgFromResourceId(_vectorIcon.ResourceId, false);
            SvgDark = ImageResources.SvgFromResourceId(_vectorIcon.ResourceId, true);
            _darkBitmap = ImageResources.CreateBitmap(_vectorIcon.ResourceId, sizeInPixels.Width, sizeInPixels.Height, true);
            // The exist in the icon table.
            ResourceId = _vectorIcon.ResourceId;
            var svgResource = ImageResources.SvgResourceFromId(_vectorIcon.ResourceId);
            ResourceName = svgResource?.Item1;
            DarkMode = DarkModeOptionFromImageResources(_vectorIcon.ResourceId);
          }
          else
          {
            _lightBitmap = DrawingUtilities.BitmapFromSvg(_vectorIcon.SvgString, sizeInPixels.Width, sizeInPixels.Height, false);
            if (_lightBitmap != null)
            {
              SvgLight = _vectorIcon.SvgString;
              SvgDark = _vectorIcon.SvgDarkString;
              // The dark SVG is rendered with the false flag. If that yields nothing, the light
              // SVG is rendered again with the true flag.
              _darkBitmap = DrawingUtilities.BitmapFromSvg(_vectorIcon.SvgDarkString, sizeInPixels.Width, sizeInPixels.Height, false);
              if (_darkBitmap == null)
              {
                _darkBitmap = DrawingUtilities.BitmapFromSvg(_vectorIcon.SvgString, sizeInPixels.Width, sizeInPixels.Height, true);
              }
              // Only when both strings are non-blank is DarkMode set, to UseSame for ordinally
              // equal text and to SpeifyDark otherwise.
              if (!string.IsNullOrWhiteSpace(_vectorIcon.SvgString) && !string.IsNullOrWhiteSpace(_vectorIcon.SvgDarkString))
              {
                DarkMode = _vectorIcon.SvgString.Equals(_vectorIcon.SvgDarkString, StringComparison.Ordinal) ? DarkModeOption.UseSame : DarkModeOption.SpeifyDark;
              }
            }
          }
        }
        // Also reached when the icon was found but neither of its paths produced a bitmap.
        if (_lightBitmap == null)
        {
          // Not found in the icon table.
          _lightBitmap = ImageResources.CreateBitmap(iconId, sizeInPixels.Width, sizeInPixels.Height, false);
          if (_lightBitmap != null)
          {
            ResourceName = $"{iconId}";
            // We'll use this id later on.
            SvgLight = ImageResources.SvgFromResourceId(iconId, false);
            SvgDark = ImageResources.SvgFromResourceId(iconId, true);
            _darkBitmap = ImageResources.CreateBitmap(iconId, sizeInPixels.Width, sizeInPixels.Height, true);
            ResourceId = iconId;
          }
          // Computed even when CreateBitmap failed; the file-bitmap fallback below then overrides
          // it with UseSame.
          DarkMode = DarkModeOptionFromImageResources(iconId);
        }
        // Final fallback.
        if (_lightBitmap == null)
        {
          // Two clones are taken so each field owns a separate bitmap that Dispose can release;
          // src itself is not disposed here.
          Bitmap src = file.GetBitmap(iconId, sizeInPixels);
          _lightBitmap = src?.Clone() as Bitmap;
          _darkBitmap = src?.Clone() as Bitmap;
          DarkMode = DarkModeOption.UseSame;
        }
      }
      // If all else has failed, fallback to a blank.
      if (_lightBitmap == null)
      {
        // Two distinct blanks, so disposing one never affects the other.
        _lightBitmap = CreateNewBlankBitmap(sizeInPixels);
        _darkBitmap = CreateNewBlankBitmap(sizeInPixels);
      }
      // Names an icon by its SVG resource entry when one exists, else by the Guid's string form.
      if (string.IsNullOrWhiteSpace(ResourceName))
      {
        var id = ResourceId == Guid.Empty ? iconId : ResourceId;
        var svgResource = ImageResources.SvgResourceFromId(id);
        ResourceName = svgResource?.Item1;
        if (string.IsNullOrWhiteSpace(ResourceName))
        {
          ResourceName = $"{id}";
        }
      }
    }
    private DarkModeOption DarkModeOptionFromImageResources(Guid iconId)
    {
      if (iconId == Guid.Empty) return DarkModeOption.AutoConvert;
      var svgResource = ImageResources.SvgResourceFromId(iconId);
      // A missing resource, or one whose light or dark text is blank, is treated as needing
      // automatic dark conversion.
      if (string.IsNullOrWhiteSpace(svgResource?.Item1) || string.IsNullOrWhiteSpace(svgResource?.Item2))
        return DarkModeOption.AutoConvert;
      if (svgResource.Item1.Equals(svgResource.Item2, StringComparison.Ordinal))
        return DarkModeOption.UseSame;
      return DarkModeOption.SpeifyDark;
    }
    #endregion
    #region Methods

    // Create a blank bitmap for when there's no user added bitmap, while maintaining ARGB color order.
    private Bitmap CreateNewBlankBitmap(Size sizeInPixels)
    {
      // Alpha 0 makes the fill fully transparent; the theme colour only supplies the RGB channels.
      var newBitmap = new Bitmap(sizeInPixels.Width, sizeInPixels.Height, PixelFormat.Format32bppPArgb);
      using (var newGraphics = Graphics.FromImage(newBitmap))
      {
        using (Brush brush = new SolidBrush(Color.FromArgb(0, RhUiColors.ButtonStartGradient)))
        {
          newGraphics.FillRectangle(brush, 0, 0, newBitmap.Width, newBitmap.Height);
        }
      }
      return newBitmap;
    }
    #endregion
    #region IDisposable
    /// <summary>
    /// Fields are nulled after disposal so repeated calls do nothing.
    /// </summary>
    public void Dispose()
    {
      if (_lightBitmap != null)
      {
        _lightBitmap.Dispose();
        _lightBitmap = null;
      }
      if (_darkBitmap != null)
      {
        _darkBitmap.Dispose();
        _darkBitmap = null;
      }
    }
    #endregion
  }
}
