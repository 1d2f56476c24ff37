/*
 * Serializes a script archive as a "type" tag plus a nested "script" entry, and handles only
 * ScriptTemplate and ScriptTemplateCTX. TryRead uses the tag to choose which class parses the
 * nested entry. Both methods return false for anything else.
 */
using GH_IO.Serialization;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH1;

public class ScriptArchiveSerializer : DataSerializer<IScriptArchive>
{
  public override bool TryWrite(IWriter writer, IScriptArchive data)
  {
    if (data is ScriptTemplate t)
    {
      writer.WriteString("type", "script");
      writer.Write("script", t);

      return true;
    }

    if (data is ScriptTemplateCTX c)
    {
      writer.WriteString("type", "contextual");
      writer.Write("script", c);

      return true;
    }

    return false;
  }

  public override bool TryRead(IReader reader, out IScriptArchive? data)
  {
    data = null;

    // get type, if any
    if (reader.TryReadString("type", out var type))
    {
      switch (type)
      {
        case "script" : return ScriptTemplate.TryReadScript(reader.GetReader("script"), out data);
        case "contextual" : return ScriptTemplateCTX.TryReadScript(reader.GetReader("script"), out data);
      }
    }

    // Reached when the tag is missing or has an unknown value; data is left null.
    return false;
  }
}
