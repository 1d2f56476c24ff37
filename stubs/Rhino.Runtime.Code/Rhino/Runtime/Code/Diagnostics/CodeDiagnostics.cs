// Stand-in for the host scripting core (Rhino.Runtime.Code): the diagnostics of a code's last build or check; setting them raises Changed.

namespace Rhino.Runtime.Code.Diagnostics;

public sealed class CodeDiagnostics : IEnumerable<Diagnostic>
{
  readonly Code m_code;
  Diagnosis m_diagnosis = Diagnosis.Empty;

  public CodeDiagnostics(Code code) { m_code = code; }

  public event Action<Code> Changed;

  public void Set(Diagnosis diagnosis)
  {
    m_diagnosis = diagnosis ?? Diagnosis.Empty;
    Changed?.Invoke(m_code);
  }

  public IEnumerator<Diagnostic> GetEnumerator() => m_diagnosis.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
