// Stand-in for the host scripting core (Rhino.Runtime.Code): a named input or output parameter of a code.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code;

public class Param : ISerializable
{
  protected Param() { }

  public Param(string name, Type type, bool isStrict = true)
    : this(name, new ParamType(type), isStrict) { }

  public Param(string name, ParamType type, bool isStrict = true)
  {
    Name = name;
    ValueType = type ?? ParamType.Any;
    IsStrict = isStrict;
  }

  public Param(Param other)
  {
    Name = other.Name;
    ValueType = other.ValueType;
    IsStrict = other.IsStrict;
    AutoDeclare = other.AutoDeclare;
  }

  public string Name { get; protected set; } = string.Empty;
  public ParamType ValueType { get; protected set; } = ParamType.Any;
  public bool IsStrict { get; protected set; }

  /// <summary>Whether the code declares this parameter as a variable before it runs.</summary>
  public bool AutoDeclare { get; set; } = true;

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadString("name", out var name)) Name = name;
    if (reader.TryReadBoolean("strict", out var strict)) IsStrict = strict;
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteString("name", Name);
    if (IsStrict) writer.WriteBoolean("strict", IsStrict);
  }

  public override string ToString() => Name;
}
