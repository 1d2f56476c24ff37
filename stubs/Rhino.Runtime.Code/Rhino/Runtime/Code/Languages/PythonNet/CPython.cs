// Stand-in for the host scripting core (Rhino.Runtime.Code): the Python 3 language (CPython through pythonnet, see
// CPythonEngine). It keeps the identity its language names (3.13) whichever CPython 3 the machine serves. Constructing it
// starts the engine, then the language's InitRuntime prepares the runtime, and its status ends ready; where the machine has no
// shared Python 3 library, initialisation ends with an error saying that the runtime is missing.
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Extensions.PythonLanguage;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public abstract class CPython<TCode> : Language<TCode> where TCode : CPythonCode
{
  protected readonly CPythonRuntime m_runtime;
  readonly CPythonEnvirons m_environs = new CPythonEnvirons();

  public override LanguageIdentity Id { get; }
  public override IRuntime Runtime => m_runtime;
  public override IEnvirons Environs => m_environs;
  public string RuntimeId { get; }

  protected abstract string CreateRuntimeId(int major, int minor, int patch);

  /// <summary>Called once the engine started, to prepare the runtime.</summary>
  protected virtual void InitRuntime(PythonLanguageConfigs configs) { }

  protected CPython(string name, string taxonomy)
  {
    Id = new LanguageIdentity(name, taxonomy, new Version(3, 13, 13));
    RuntimeId = CreateRuntimeId(3, 13, 13);
    m_runtime = new CPythonRuntime(RuntimeId);
    Start();
  }

  void Start()
  {
    try
    {
      m_runtime.Start();
      InitRuntime(new PythonLanguageConfigs());
      m_status.EndInit();
      RhinoCode.Logger.Info($"{Id.Name} {Id.Version} runs on CPython {m_runtime.Engine.Version} ({m_runtime.Engine.Library})");
    }
    catch (Exception e)
    {
      m_status.EndInit("Error Initializing Python 3", new RuntimeInitError("PY3001", Id, e));
      RhinoCode.Logger.Error($"Error Initializing {Id.Name} | {e.GetBaseException().Message}");
    }
  }

  /// <summary>Stops the engine.</summary>
  public void Shutdown() => CPythonEngine.Shutdown();
}
