/*
 * Maps GUIDs to vector toolbar-button icons and reads and writes them as an "icons" XML element.
 * An icon entry either names a resource or carries a name plus light and/or dark SVG markup. A
 * resource reference takes precedence on both read and write. GetBitmapForId creates missing icons
 * from resources keyed by their GUID and caches the result, even a null one. GetCachedBitmapForId
 * does the same lookups on one static, process-wide instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Rhino.PlugIns;

using Rhino.UI;
using Rhino.UI.XML;

namespace Toolbars
{
  /// <summary>
  /// Dictionary keyed by guid mapping to image used for toolbuttons.
  /// </summary>
  class VectorIconCollection
  {
    Dictionary<Guid, VectorIcon> _icons = new Dictionary<Guid, VectorIcon>();
    internal Dictionary<Guid, VectorIcon> Icons { get { return _icons; } }

#region XML

    public void Parse( XmlNode node )
    {
      // Any other element is ignored, leaving the collection unchanged.
      if ( string.Compare(node.Name, "icons", StringComparison.Ordinal)!=0 )
        return;

      for (var n = node.FirstChild; n != null; n = n.NextSibling)
      {
        // Children with no parseable guid are skipped; a repeated guid overwrites the earlier
        // entry.
        if (n.Name.Equals("icon") && StringParse.TryGetAttributeGuid(n, "guid", out var g))
        {
          var s = "";
          // A resource attribute wins, and any name, light or dark content on the same element is
          // ignored.
          if (StringParse.GetNodeAttributeString(n, "resource", ref s))
          {
            _icons[g] = VectorIcon.CreateRhinoUiResourceIcon(s);
            continue;
          }

          s = "";
          StringParse.GetNodeAttributeString(n, "name", ref s);

          var light = SvgStringFromNode(n, "light");
          var dark = SvgStringFromNode(n, "dark");
          // An entry is added only when at least one SVG child has content; otherwise any existing
          // entry for that guid is kept.
          if (light != null || dark != null)
            _icons[g] = VectorIcon.CreateRhinoUiResourceIcon(s, light, dark);
        }
      }
    }

    string SvgStringFromNode(XmlNode node, string key)
    {
      if (node == null)
        return null;

      if (!node.HasChildNodes)
        return null;

      // Returns the inner markup of the named child element, which is the SVG text itself, or null
      // if that child is missing or empty.
      var n = node.SelectSingleNode(key);
      if (n != null && n.HasChildNodes)
        return n.InnerXml;

      return null;
    }

#endregion
    
    public void Add(Guid id, string resourceSvg)
    {
      _icons[id] = VectorIcon.CreateRhinoUiResourceIcon(resourceSvg);
    }

    public int Count
    {
      get { return _icons.Count; }
    }

    /// <summary>
    /// Guid.Empty is always reported as missing, even though Add can store an entry under it.
    /// </summary>
    public bool TryGet(Guid id, out VectorIcon value)
    {
      if (id == Guid.Empty)
      {
        value = null;
        return false;
      }
      return _icons.TryGetValue(id, out value);
    }
    /// <summary>
    /// Sets icon into collection replacing existing entry.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="icon"></param>
    /// <returns>true if existing entry was replaced.</returns>
    public bool Modify(Guid id, VectorIcon icon)
    {
      // Guid.Empty is rejected without being stored, and false is returned.
      if (id == Guid.Empty)
        return false;
      
      var exists = _icons.ContainsKey(id);
      _icons[id] = icon;
      return exists;
    }

    private static VectorIconCollection _vectorIcons = new VectorIconCollection();

    /// <summary>
    /// Returns a bitmap for a given icon id
    /// </summary>
    /// <param name="id">Id of the icon</param>
    /// <param name="size">Desired size for the icon</param>
    /// <returns></returns>
    public Bitmap GetBitmapForId(Guid id, Size size)
    {
      // A cached null entry returns null at once, without trying to create the icon again.
      if (_icons.TryGetValue(id, out var icon))
      {
        return icon?.GetBitmap(size);
      }

      if (id != Guid.Empty) //we should always have something other than empty guid
      {
        // The result is cached even when null, so a failed resource lookup is not repeated for the
        // same id.
        icon = VectorIcon.CreateRhinoUiResourceIcon(id);
        _icons[id] = icon;
        if (icon != null)
          return icon.GetBitmap(size);
      }
      return null;
    }

    public static class Key
    {
      public const string TableNode = "icons";
      public const string ItemNode = "icon";
      public const string Id = "guid";
      public const string Resource = "resource";
      public const string Name = "name";
      public const string LightSvg = "light";
      public const string DarkSvg = "dark";
    }

    internal void Write(XmlWriter writer)
    {
      // An empty collection writes nothing, not even an empty "icons" element.
      if (Count < 1)
        return;

      writer.WriteStartElement(Key.TableNode);
      foreach (var keyItem in _icons)
      {
        var id = keyItem.Key;
        var icon = keyItem.Value;
        if (icon == null)
          continue;
        // Entries with neither a resource name nor a light SVG would have nothing to reload, so
        // they are skipped.
        if (string.IsNullOrEmpty(icon.ResourceName) && string.IsNullOrEmpty(icon.SvgString))
          continue;
        writer.WriteStartElement(Key.ItemNode);
        writer.WriteAttributeString(Key.Id, id.ToString());
        if (!string.IsNullOrEmpty(icon.ResourceName))
        {
          writer.WriteAttributeString(Key.Resource, icon.ResourceName);
        }
        else if (!string.IsNullOrWhiteSpace(icon.Name))
        {
          // Only the file-name part of the name is saved; an icon with a blank name is written
          // with just its guid attribute.
          writer.WriteAttributeString(Key.Name, Path.GetFileName(icon.Name));
          WriteSvgString(writer, Key.LightSvg, icon.SvgString);
          WriteSvgString(writer, Key.DarkSvg, icon.SvgDarkString);
        }
        writer.WriteEndElement();
      }
      writer.WriteEndElement();

    }

    void WriteSvgString(XmlWriter writer, string key, string svgString)
    {
      if (!string.IsNullOrWhiteSpace(svgString))
      {
        writer.WriteStartElement(key);
        // Written raw so the markup comes back unchanged through InnerXml in Parse.
        writer.WriteRaw(svgString);
        writer.WriteEndElement();
      }
    }

    public void Dispose()
    {
      // Disposes each icon but keeps the entries, so later lookups can return disposed icons.
      foreach (var icon in _icons)
      { 
        icon.Value?.Dispose();
      }
    }

    /// <summary>
    /// Uses a single static collection, separate from any instance filled by Parse.
    /// </summary>
    public static Bitmap GetCachedBitmapForId(Guid id, Size size)
    {
      return _vectorIcons.GetBitmapForId(id, size);
    }
  }
}
