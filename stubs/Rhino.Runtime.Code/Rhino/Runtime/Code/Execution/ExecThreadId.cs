// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a thread the debugger reports.

namespace Rhino.Runtime.Code.Execution;

public class ExecThreadId : IEquatable<ExecThreadId>
{
  public static ExecThreadId Empty { get; } = new ExecThreadId(0);

  public ExecThreadId(int id) { Id = id; }

  public int Id { get; }

  /// <summary>The name of the thread (none unless the debugger reports one).</summary>
  public virtual string Name => string.Empty;

  public bool Equals(ExecThreadId other) => other is not null && other.Id == Id;
  public override bool Equals(object obj) => Equals(obj as ExecThreadId);
  public override int GetHashCode() => Id;
  public static bool operator ==(ExecThreadId a, ExecThreadId b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(ExecThreadId a, ExecThreadId b) => !(a == b);
  public override string ToString() => Id.ToString();
}
