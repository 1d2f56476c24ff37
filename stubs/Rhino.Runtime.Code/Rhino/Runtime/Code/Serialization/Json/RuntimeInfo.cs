// Stand-in for the host scripting core (Rhino.Runtime.Code): information about a deployed language runtime.

namespace Rhino.Runtime.Code.Serialization.Json;

public class RuntimeInfo : ISerializable
{
  public TargetArchitecture Architecture { get; set; } = RhinoCode.TargetArchitecture;

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadEnum<TargetArchitecture>("arch", out var arch)) Architecture = arch;
  }

  public virtual void Write(IWriter writer) => writer.WriteEnum("arch", Architecture);
}
