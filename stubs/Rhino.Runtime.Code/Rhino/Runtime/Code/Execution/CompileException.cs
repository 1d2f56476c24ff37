// Stand-in for the host scripting core (Rhino.Runtime.Code): an error raised while a code was built, with its diagnosis.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Execution;

public class CompileException : Exception
{
  public CompileException(Diagnostic diagnostic) : this(new[] { diagnostic }) { }

  public CompileException(IEnumerable<Diagnostic> diagnostics)
    : this(new Diagnosis(diagnostics)) { }

  public CompileException(Diagnosis diagnosis)
    : base(string.Join(Environment.NewLine, diagnosis.Select(d => d.Message)))
  {
    Diagnosis = diagnosis;
  }

  public Diagnosis Diagnosis { get; }

  public ExecuteException ToExecuteException() => new ExecuteException(Message, this);
  public ExecuteException ToPythonExecuteException() => new ExecuteException(Message, this);
}
