/*
 * Chooses which script type to deserialize from a stored "type" string, and writes either type
 * through the shared archive serializer.
 */
using RhinoCodePlatform.GH1;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;
  
internal sealed class Grasshopper1ScriptSerializer : ScriptArchiveSerializer, IDataSerializer<IGrasshopper1Script>
{
  public bool TryWrite(IWriter writer, IGrasshopper1Script data)
    => TryWrite(writer, (IScriptArchive)data);

  public bool TryRead(IReader reader, out IGrasshopper1Script data)
  {
    data = null;
    // A "type" value that is missing or unknown returns false with `data` left null.
    if (reader.TryReadString("type", out string type))
    {
      switch (type)
      {
        case "script":
        {
          return Grasshopper1Script.TryReadScript(reader.GetReader("script"), out data);
        }
        case "contextual":
        {
          return Grasshopper1ScriptCTX.TryReadScript(reader.GetReader("script"), out data);
        }
      }
    }

    return false;
  }
}
