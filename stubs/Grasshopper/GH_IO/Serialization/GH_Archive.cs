// Stand-in for the older node editor's SDK: a document archive, a tree of chunks under one root
// node, written to and read from XML (with an XML declaration) and a binary form.
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace GH_IO.Serialization
{
  public class GH_Archive
  {
    public const string GrasshopperBinaryExtension = ".gh";
    public const string GrasshopperXmlExtension = ".ghx";

    private const string BinaryHeader = "GH_Archive";

    public string Path { get; set; } = string.Empty;

    public GH_Chunk GetRootNode { get; private set; } = new GH_Chunk("Root");

    /// <summary>Reads an archive file: the XML form for .ghx, else the binary form. False when the file holds neither.</summary>
    public bool ReadFromFile(string path)
    {
      try
      {
        var xml = string.Equals(System.IO.Path.GetExtension(path), GrasshopperXmlExtension, System.StringComparison.OrdinalIgnoreCase);
        if (!(xml ? Deserialize_Xml(File.ReadAllText(path)) : Deserialize_Binary(File.ReadAllBytes(path))))
          return false;
        Path = path;
        return true;
      }
      catch (System.Exception e) when (e is IOException || e is System.Xml.XmlException)
      {
        return false;
      }
    }

    /// <summary>Writes the object into a new chunk of that name under the root.</summary>
    public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(GetRootNode.CreateChunk(name));

    /// <summary>Reads the object from the root's chunk of that name; false when there is none.</summary>
    public bool ExtractObject(GH_ISerializable obj, string name)
    {
      var chunk = GetRootNode.FindChunk(name);
      return chunk is object && obj.Read(chunk);
    }

    public byte[] Serialize_Binary()
    {
      using (var stream = new MemoryStream())
      {
        using (var writer = new BinaryWriter(stream, Encoding.UTF8))
        {
          writer.Write(BinaryHeader);
          GetRootNode.Write(writer);
        }
        return stream.ToArray();
      }
    }

    public bool Deserialize_Binary(byte[] data)
    {
      using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
      {
        if (reader.ReadString() != BinaryHeader)
          throw new InvalidDataException("Data is not a binary archive");
        var root = new GH_Chunk("Root");
        root.Read(reader);
        GetRootNode = root;
      }
      return true;
    }

    public string Serialize_Xml()
    {
      var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), GetRootNode.ToXml());
      return document.Declaration + "\n" + document.Root;
    }

    public bool Deserialize_Xml(string xml)
    {
      var root = new GH_Chunk("Root");
      root.FromXml(XDocument.Parse(xml).Root);
      GetRootNode = root;
      return true;
    }
  }
}
