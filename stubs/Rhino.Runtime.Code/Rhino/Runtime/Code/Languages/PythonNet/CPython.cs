// Stand-in for the host scripting core (Rhino.Runtime.Code): the Python 3 language (CPython through pythonnet). No Python 3
// runtime is served for this machine, so the language registers and its initialisation ends with an error saying
// that the runtime is missing; its codes do not run.
using Rhino.Runtime.Code.Extensions.PythonLanguage;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public abstract class CPython<TCode> : Language<TCode> where TCode : CPythonCode
{
  protected readonly CPythonRuntime m_runtime;

  public override LanguageIdentity Id { get; }
  public override IRuntime Runtime => m_runtime;
  public string RuntimeId { get; }

  protected abstract string CreateRuntimeId(int major, int minor, int patch);

  /// <summary>Called once the runtime started, to prepare it (never here: there is no runtime).</summary>
  protected virtual void InitRuntime(PythonLanguageConfigs configs) { }

  protected CPython(string name, string taxonomy)
  {
    Id = new LanguageIdentity(name, taxonomy, new Version(3, 13, 13));
    RuntimeId = CreateRuntimeId(3, 13, 13);
    m_runtime = new CPythonRuntime(RuntimeId);
    m_status.EndInit("Error Initializing Python 3",
      new RuntimeInitError("PY3001", Id, new System.IO.DirectoryNotFoundException($"Python 3 runtime {RuntimeId} is missing")));
    RhinoCode.Logger.Error($"Error Initializing {name} | Python 3 runtime {RuntimeId} is missing");
  }

  /// <summary>Stops the runtime (none runs).</summary>
  public void Shutdown() { }
}
