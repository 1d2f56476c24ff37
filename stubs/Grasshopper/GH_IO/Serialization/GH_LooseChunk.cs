// Stand-in for the older node editor's SDK: a named archive chunk holding typed items and child
// chunks, written to and read from XML.
using System.Xml.Linq;

namespace GH_IO.Serialization
{
  public class GH_LooseChunk : GH_Chunk
  {
    public GH_LooseChunk(string name) : base(name) { }

    public string Serialize_Xml() => ToXml().ToString();

    public void Deserialize_Xml(string xml)
    {
      Clear();
      FromXml(XElement.Parse(xml));
    }
  }
}
