// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a run context, with its threads and frames.

namespace Rhino.Runtime.Code.Execution;

public class ContextIdentity : IComparable<ContextIdentity>
{
  public static ContextIdentity Empty { get; } = new ContextIdentity(Guid.Empty);

  public ContextIdentity(Guid id) { Id = id; }

  /// <summary>A new identity with a name (e.g. the kind of run it is for).</summary>
  public ContextIdentity(string name) : this(Guid.NewGuid()) { m_name = name; }

  readonly string m_name;

  public Guid Id { get; }
  public string Name => string.IsNullOrEmpty(m_name) ? Id.ToString() : m_name;

  public virtual int CompareTo(ContextIdentity other) => other is null ? 1 : Id.CompareTo(other.Id);
  public override bool Equals(object obj) => obj is ContextIdentity other && Equals(other);
  public virtual bool Equals(ContextIdentity other) => other is not null && other.Id == Id;
  public override int GetHashCode() => Id.GetHashCode();
  public static bool operator ==(ContextIdentity a, ContextIdentity b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(ContextIdentity a, ContextIdentity b) => !(a == b);

  public int GetThreadId() => Environment.CurrentManagedThreadId;

  public ExecFrameId GetFrameId(string frameId) => new ExecFrameId(frameId);

  public ExecFrameId GetFrameId(System.Diagnostics.StackFrame frame)
    => new ExecFrameId(frame?.GetMethod() is { } m ? $"{m.DeclaringType?.FullName}.{m.Name}" : string.Empty);

  public override string ToString() => Id.ToString();
}
