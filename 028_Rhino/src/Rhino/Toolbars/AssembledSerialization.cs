/*
 * Loads a toolbar file from a path or a stream. It first scans the XML for the RhinoUI element's
 * major_ver and minor_ver attributes, then rewinds the stream and picks a reader by major version.
 * Major versions above 5 go to RuiSerialization. Versions 1 to 5 are loaded into an XmlDocument,
 * read by the legacy serializer and translated into the current RuiFile form. Any exception or
 * unreadable version yields false with a null result, so callers only need the return value.
 */
using System;
using System.IO;
using System.Xml;
using Rhino.Toolbars.IO;
using Rhino.Toolbars.IO.Legacy;

namespace Rhino.Toolbars
{
  internal class AssembledSerialization
  {
    const string VersionNodeName = "RhinoUI";

    public static bool TryDeserialize(string filePath, out RuiFile ruiFile)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        ruiFile = null;
        return false;
      }

      try
      {
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
          return TryDeserialize(stream, out ruiFile);
        }
      }
      catch
      {
        ruiFile = null;
        return false;
      }
    }

    public static bool TryDeserialize(Stream stream, out RuiFile ruiFile)
    {
      ruiFile = null;
      try
      {
        var start = stream.Position;
        if (!TryGetVersion(stream, out var version)) return false;
        if (version.Major <= 0) return false;
        // TryGetVersion reads ahead with its own XmlReader, so the stream goes back to where it
        // started before the chosen reader runs. A stream that cannot seek throws on Position, and
        // the catch turns that into false.
        stream.Position = start;
        if (version.Major > 5)
        {
          return RuiSerialization.TryDeserialize(stream, out ruiFile);
        }

        var document = new XmlDocument();
        document.Load(stream);
        var serializer = new LegacyRuiFileSerializer();
        if (!serializer.TryDeserialize(document, out var legacyFile)) return false;
        if (!Translation.Translate(legacyFile, out ruiFile)) return false;
        return ruiFile != null;
      }
      catch
      {
        // ignored
      }

      return false;
    }

    static bool TryGetVersion(Stream stream, out Version version)
    {
      version = new Version(0, 0, 0);
      try
      {
        var settings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore };
        var reader = XmlReader.Create(stream, settings);
        while (reader.Read())
        {
          if (reader.NodeType != XmlNodeType.Element) continue;
          if (reader.Name != VersionNodeName) continue;

          var major = reader.GetAttribute("major_ver");
          var minor = reader.GetAttribute("minor_ver");
          // Only the first RhinoUI element counts. Example: major_ver 5 and minor_ver 1 give 5.1.0
          // and take the legacy path. A missing attribute adds nothing, giving a string such as
          // ".1.0" that fails to parse.
          return Version.TryParse(major + "." + minor + ".0", out version) && version != null;
        }
      }
      catch
      {
        // ignored
      }

      return false;
    }
  }
}
