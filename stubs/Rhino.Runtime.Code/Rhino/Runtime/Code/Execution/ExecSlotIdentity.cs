// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a variable of a traced run.

namespace Rhino.Runtime.Code.Execution;

public class ExecSlotIdentity
{
  public ExecSlotIdentity(ExecSlotKind kind, ExecSlotAccess access, string identifier)
    : this(kind, access, string.Empty, identifier) { }

  public ExecSlotIdentity(ExecSlotKind kind, ExecSlotAccess access, string typeIdentifier, string identifier)
  {
    Kind = kind;
    Access = access;
    TypeIdentifier = typeIdentifier;
    Identifier = identifier;
  }

  public ExecSlotKind Kind { get; }
  public ExecSlotAccess Access { get; }
  public string TypeIdentifier { get; }
  public string Identifier { get; }

  public virtual string GetTypeRepr(bool compact) => TypeIdentifier;

  public override string ToString() => Identifier;
}
