// Stand-in for the host scripting core (Rhino.Runtime.Code): a set of diagnostics.

namespace Rhino.Runtime.Code.Diagnostics;

public sealed class Diagnosis : IEnumerable<Diagnostic>
{
  readonly Diagnostic[] m_diagnostics;

  public static Diagnosis Empty { get; } = new Diagnosis(Array.Empty<Diagnostic>());

  public Diagnosis(Diagnostic diagnostic) : this(new[] { diagnostic }) { }

  public Diagnosis(IEnumerable<Diagnostic> diagnostics)
  {
    m_diagnostics = diagnostics?.ToArray() ?? Array.Empty<Diagnostic>();
  }

  public int Length => m_diagnostics.Length;

  public IEnumerator<Diagnostic> GetEnumerator() => ((IEnumerable<Diagnostic>)m_diagnostics).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
