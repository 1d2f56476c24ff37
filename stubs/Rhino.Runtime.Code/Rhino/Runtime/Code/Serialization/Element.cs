// Stand-in for the host scripting core (Rhino.Runtime.Code): a serialized value, kept so that it can be read or written again (kept as JSON in the stand-in).
using System.Text.Json;
using Rhino.Runtime.Code.Serialization.Json;

namespace Rhino.Runtime.Code.Serialization;

public class Element : IDisposable
{
  public Element(JsonElement value) { Value = value.Clone(); }

  public JsonElement Value { get; }

  public IReader ToReader() => new JsonStreamReader(Value);

  public void Dispose() { }

  public override string ToString() => Value.GetRawText();
}
