// Stand-in for the host scripting core (Rhino.Runtime.Code): an error raised while a code was built, with its diagnosis.
// It is an execution error: running a code that does not build fails with it, and the editor (part 039's
// CodesAspect) catches a run's ExecuteException and reads its compile errors from the run's result.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Execution;

public class CompileException : ExecuteException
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
