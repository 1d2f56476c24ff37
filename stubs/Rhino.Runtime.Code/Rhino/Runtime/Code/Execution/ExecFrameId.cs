// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a frame of a traced run.

namespace Rhino.Runtime.Code.Execution;

public readonly struct ExecFrameId : IEquatable<ExecFrameId>, IComparable<ExecFrameId>
{
  public static ExecFrameId Empty { get; } = new ExecFrameId(string.Empty);

  public ExecFrameId(string id) { Id = id ?? string.Empty; }

  public string Id { get; }
  public string Name => Id;

  public int CompareTo(ExecFrameId other) => string.CompareOrdinal(Id, other.Id);
  public bool Equals(ExecFrameId other) => other.Id == Id;
  public override bool Equals(object obj) => obj is ExecFrameId f && Equals(f);
  public override int GetHashCode() => (Id ?? string.Empty).GetHashCode();
  public override string ToString() => Id;
}
