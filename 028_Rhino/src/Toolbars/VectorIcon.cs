/*
 * Supplies icon bitmaps at requested sizes from one of three sources: a Rhino UI image resource
 * id, the name of an SVG embedded in the assembly that holds HostUtils, or SVG text given directly
 * with an optional dark variant. GetBitmap first tries the resource id through ImageResources and
 * falls back to rendering SVG. Results go into a small per-size cache kept in most-recently-used
 * order, which is emptied whenever dark mode changes. Cached bitmaps belong to the icon and are
 * disposed when evicted or by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RhinoWindows.Forms;

namespace Toolbars
{
  class VectorIcon
  {
    private Guid _resourceId;
    private string _resourceName;

    public Guid ResourceId
    {
      get 
      {
        return _resourceId;
      }
    }

    /// <summary>
    /// Loaded lazily on first read. It is set to "" before the lookup so a missing resource is not
    /// searched for again. For icons built from SVG text, _resourceName is null, so the stored text
    /// (or null) is returned as is.
    /// </summary>
    private string _svg;
    public string SvgString
    {
      get 
      {
        if( (null == _svg) && (String.IsNullOrEmpty(_resourceName) == false) )
        {
          _svg = "";
          // A name "Foo.svg" is looked up as "Rhino.UI.Resources.svg.Foo.svg".
          string manifestResourceName = "Rhino.UI.Resources.svg."+_resourceName;
          System.Reflection.Assembly asm = typeof(Rhino.Runtime.HostUtils).Assembly;
          System.IO.Stream stream = asm.GetManifestResourceStream(manifestResourceName);
          if( stream!=null )
          {
            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
            _svg = sr.ReadToEnd();
            sr.Close();
          }
        }
        return _svg;
      }
    }

    private string _svgDark;
    public string SvgDarkString
    {
      get { return _svgDark; }
    }

    public string ResourceName
    {
      get 
      {
        return _resourceName;
      }
    }

    private string _name;
    public string Name
    {
      get
      {
        return _name;
      }
    }

    private List<Tuple<Size, Bitmap>> _bitmaps = new List<Tuple<Size, Bitmap>>();

    /// <summary>
    /// A string that parses as a Guid becomes the resource id; any other string is kept as the
    /// embedded SVG name.
    /// </summary>
    private VectorIcon(string resourceName)
    {
      System.Guid resourceId;
      if (System.Guid.TryParse(resourceName, out resourceId))
        _resourceId = resourceId;
      else
        _resourceName = resourceName;
    }

    private VectorIcon(System.Guid resourceId)
    {
      _resourceId = resourceId;
    }

    /// <summary>
    /// Returns null for blank input and drops any text before the first "&lt;svg", such as an XML
    /// prolog, so "&lt;?xml ...?&gt;\n&lt;svg ..." becomes "&lt;svg ...". Text that starts with
    /// "&lt;svg" or has none is returned unchanged.
    /// </summary>
    public static string TrimSvgString(string svg)
    {
      if (string.IsNullOrWhiteSpace(svg))
        return null;
      var i = svg.IndexOf("<svg");
      if (i > 0)
      {
        return svg.Substring(i)?.TrimStart('\n', '\r');
      }

      return svg;
    }

    private VectorIcon(string name, string svg, string dark)
    {
      _svg = TrimSvgString(svg);
      _svgDark = TrimSvgString(dark);
      _name = name;
    }

    public static VectorIcon CreateRhinoUiResourceIcon(string resourceName)
    {
      return string.IsNullOrWhiteSpace(resourceName) ? null : new VectorIcon(resourceName);
    }

    public static VectorIcon CreateRhinoUiResourceIcon(System.Guid resourceId)
    {
      return Guid.Empty == resourceId ? null : new VectorIcon(resourceId);
    }

    /// <summary>
    /// Needs a name and at least one non-blank SVG, light or dark; otherwise it returns null.
    /// </summary>
    public static VectorIcon CreateRhinoUiResourceIcon(string name, string svg, string darkSvg)
    {
      if (string.IsNullOrWhiteSpace(name))
        return null;

      if( (string.IsNullOrWhiteSpace(svg)) &&
          (string.IsNullOrWhiteSpace(darkSvg)) )
        return null;

      return new VectorIcon(name, svg, darkSvg);
    }

    /// <summary>
    /// Records which mode the cached bitmaps were made for; false until the first switch.
    /// </summary>
    private bool _bitmapsAreDarkMode;
    public Bitmap GetBitmap(Size size)
    {
      // On a mode switch every cached bitmap is disposed, so bitmaps handed out earlier become
      // unusable.
      if (RhUiColors.IsDarkMode() != _bitmapsAreDarkMode)
      {
        for (int i = 0; i < _bitmaps.Count; i++)
        {
          var (_, bitmap) = _bitmaps[i];
          bitmap?.Dispose();
        }
        _bitmaps = new List<Tuple<Size, Bitmap>>();
        _bitmapsAreDarkMode = RhUiColors.IsDarkMode();
      }

      for (int i=0; i<_bitmaps.Count; i++)
      {
        var (key, bitmap) = _bitmaps[i];

        if (key == size)
        {
          // A hit moves the entry to the front, so the list runs from most to least recently used.
          if( i > 0 )
          {
            var tuple = _bitmaps[i];
            _bitmaps.RemoveAt(i);
            _bitmaps.Insert(0, tuple);
          }
          return bitmap;
        }
      }

      // Trims the list to 5 entries before adding, walking from the end so RemoveAt does not shift
      // entries not yet visited; after the add there are at most 6. The new entry goes at the end,
      // so it is evicted first on the next miss unless a hit has moved it forward.
      if (_bitmaps.Count > 5)
      {
        for (int i = _bitmaps.Count - 1; i >= 5; i--)
        {
          var (_, bitmap) = _bitmaps[i];
          bitmap?.Dispose();
          _bitmaps.RemoveAt(i);
        }
      }

      var result = Rhino.UI.ImageResources.CreateBitmap(_resourceId, size.Width, size.Height, _bitmapsAreDarkMode);
      // A null result, such as for icons with no usable resource id, falls back to SVG rendering.
      if (null == result)
      {
        var darkModeEnabled = _bitmapsAreDarkMode;
        var svgString = SvgString;
        // The dark variant is rendered as written, so the renderer's dark-mode flag is turned off
        // for it.
        if (_bitmapsAreDarkMode && !string.IsNullOrWhiteSpace(SvgDarkString))
        {
          svgString = SvgDarkString;
          darkModeEnabled = false;
        }
        result = Rhino.UI.DrawingUtilities.BitmapFromSvg(svgString, size.Width, size.Height, darkModeEnabled);
      }
      // A null result is cached too, so that size is not retried until it is evicted or the mode
      // changes.
      _bitmaps.Add(new Tuple<Size,Bitmap>(size, result));

      return result;
    }

    public void Dispose()
    {
      foreach (var (_, bitmap) in _bitmaps)
        bitmap?.Dispose();
      _bitmaps.Clear();
    }
  }
}
