// Stand-in for the host SDK: Rhino.UI.XML.FileWriter, writing a new XML file (indented, in the encoding
// given) whose content a handler writes.
using System;
using System.Text;
using System.Xml;

namespace Rhino.UI.XML
{
  public static class FileWriter
  {
    /// <summary>Creates (or replaces) the file and has the handler write its elements; false when the file cannot be written.</summary>
    public static bool WriteNew(string fileName, Encoding encoding, Action<XmlWriter> writeHandler)
    {
      if (string.IsNullOrEmpty(fileName) || writeHandler == null)
        return false;
      using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Encoding = encoding, Indent = true }))
      {
        writer.WriteStartDocument();
        writeHandler(writer);
        writer.WriteEndDocument();
      }
      return true;
    }
  }
}
