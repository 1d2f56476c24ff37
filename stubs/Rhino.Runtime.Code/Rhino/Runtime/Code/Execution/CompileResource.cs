// Stand-in for the host scripting core (Rhino.Runtime.Code): a resource embedded into a compiled assembly, by its manifest name.

namespace Rhino.Runtime.Code.Execution;

public class CompileResource
{
  public CompileResource(string name, byte[] bytes)
  {
    Name = name;
    Bytes = bytes ?? Array.Empty<byte>();
  }

  public string Name { get; }
  public byte[] Bytes { get; }
}
