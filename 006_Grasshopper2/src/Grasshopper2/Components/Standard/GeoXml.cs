/*
 * Lookup helpers used when reading geographic XML, plus Render for writing it. Descendants lazily
 * yields every match in document order. Child looks only at direct children, Descendant searches
 * at any depth, and both return the first match or null. ChildValue and AttributeValue give
 * trimmed text, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// Small namespace-free helpers over the System.Xml.Linq DOM. Elements and attributes
  /// are matched by local name, ignoring any namespace.
  /// </summary>
  internal static class GeoXml
  {
    public static System.Collections.Generic.IEnumerable<XElement> Descendants(XContainer container, string localName)
    {
      foreach (var e in container.Descendants())
      {
        if (e.Name.LocalName == localName)
        {
          yield return e;
        }
      }
    }

    public static XElement Child(XElement parent, string localName)
    {
      foreach (var e in parent.Elements())
      {
        if (e.Name.LocalName == localName)
        {
          return e;
        }
      }

      return null;
    }

    public static string ChildValue(XElement parent, string localName)
    {
      // XElement.Value joins the text of all nested elements, so a child with markup inside
      // returns all of that text combined.
      return Child(parent, localName)?.Value?.Trim();
    }

    public static XElement Descendant(XElement parent, string localName)
    {
      // The search runs in document order, so a match nested inside an earlier sibling is found
      // before a later sibling's match.
      foreach (var e in parent.Descendants())
      {
        if (e.Name.LocalName == localName)
        {
          return e;
        }
      }

      return null;
    }

    public static string AttributeValue(XElement element, string localName)
    {
      foreach (var a in element.Attributes())
      {
        if (a.Name.LocalName == localName)
        {
          return a.Value?.Trim();
        }
      }

      return null;
    }

    /// <summary>Renders the element as a document with a UTF-8 XML declaration.</summary>
    public static string Render(XElement root)
    {
      var doc = new XDocument(new XDeclaration("1.0", "UTF-8", null), root);

      using (var writer = new Utf8StringWriter())
      {
        doc.Save(writer);
        return writer.ToString();
      }
    }

    /// <summary>
    /// StringWriter normally reports UTF-16, and XDocument.Save writes the writer's encoding into
    /// the declaration; reporting UTF-8 here keeps the declaration consistent with the one built in
    /// Render.
    /// </summary>
    private sealed class Utf8StringWriter : StringWriter
    {
      public override Encoding Encoding => Encoding.UTF8;
    }
  }
}
