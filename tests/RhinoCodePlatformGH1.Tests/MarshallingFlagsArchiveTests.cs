/*
 * Writes a C# ScriptTemplate with input and Guid marshalling on through ScriptArchiveSerializer
 * into a JSON object and parses it back. It checks that those two flags read back on while output
 * marshalling, never set, stays off.
 */
using System.IO;
using System.Text.Json;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization.Json;
using RhinoCodePlatform.GH1;

namespace RhinoCodePlatformGH1.Tests;

public class MarshallingFlagsArchiveTests
{
  [Fact]
  public void CSharpTemplateWithMarshallingOn_ReadsBackOn()
  {
    var script = new ScriptTemplate { Title = "area.cs", Text = "a = w * h;", LanguageSpec = LanguageSpec.CSharp, MarshInputs = true, MarshGuids = true };
    var stream = new MemoryStream();
    using (var json = new Utf8JsonWriter(stream))
    {
      // The serializer writes its fields into an object the test opens and closes, and reading
      // starts from that root element.
      json.WriteStartObject();
      Assert.True(new ScriptArchiveSerializer().TryWrite(new JsonStreamWriter(json), script));
      json.WriteEndObject();
    }

    Assert.True(new ScriptArchiveSerializer().TryRead(new JsonStreamReader(JsonDocument.Parse(stream.ToArray()).RootElement), out var read));
    Assert.Equal((true, false, true), (read.MarshInputs, read.MarshOutputs, read.MarshGuids));
  }
}
