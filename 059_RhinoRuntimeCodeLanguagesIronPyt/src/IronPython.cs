/*
 * Sets up an IronPython 2.7.12 language and starts its runtime. The constructor fixes the identity
 * and runtime id, then builds the runtime. If the runtime is already configured it starts at once;
 * otherwise it first asks the user a yes/no query. Start initializes the runtime, lets a subclass
 * adjust configs, builds the language server from those configs, and reports the end of init on
 * m_status. Any exception sets the server to IronPythonLanguageServer.None, ends init with an
 * IPY001 error and logs it.
 */
using System;

namespace Rhino.Runtime.Code.Languages.IronPython2;

#region using

using Extensions.PythonLanguage;
using Environments;

#endregion

public abstract class IronPython<TCode>
  : Language<TCode>, IIronPython
  where TCode : IronPythonCode
{
  protected IronPythonRuntime             m_runtime;
  protected IronPythonLanguageServer      m_langserver;

  abstract protected string               CreateRuntimeId(int major, int minor, int patch);

  public override LanguageIdentity        Id { get; }
  public sealed override IRuntime         Runtime => m_runtime;
  public sealed override IEnvirons        Environs => m_runtime.Environs;
  public sealed override ISupport         Support => m_langserver;
  public string                           RuntimeId { get; }

  public IronPython(string name, string taxonomy)
  {
    Id = new LanguageIdentity(name, taxonomy, new System.Version(2,7,12));
    RuntimeId = CreateRuntimeId(2,7,12);


    m_runtime = new IronPythonRuntime(this);
    if (m_runtime.IsConfigured)
    {
      Start();
    }
    else
    {
      // While the runtime is unconfigured, init stays pending until the user answers. A no ends
      // init with a cancelled error coded IPY002, and Start never runs.
      m_status.BeginQuery<QueryChoiceYesNo>(new QueryYesNo("Initialize IronPython Runtime?", choice =>
      {
        if (choice.IsYes)
          Start();
        else
          m_status.EndInit("Cancelled Initializing IronPython", new RuntimeInitCancelledError("IPY002", Id));
      }));
    }
  }

  public override LanguageStoredLibrary CreateLibrary(Uri uri)
  {
    return new IronPythonModule(LanguageSpec.Python2, m_runtime, uri);
  }

  public override LanguageSourceLibrary CreateLibrary(string name)
  {
    return new IronPythonSourceModule(LanguageSpec.Python2, m_runtime, name);
  }

  protected virtual IronPythonLanguageServer CreateLanguageServer(IronPythonRuntime runtime, PythonLanguageSupportConfigs configs)
  {
    return new IronPythonLanguageServer(runtime, configs);
  }

  /// <summary>
  /// Empty by default. Subclasses override it to change configs after the runtime is initialized
  /// and before the language server is built from configs.Server.
  /// </summary>
  protected virtual void InitRuntime(PythonLanguageConfigs configs)
  {
  }

  void Start()
  {
    try
    {
      var configs = new PythonLanguageConfigs();

      var steps = new IronPythonStartupSteps(this);

      m_runtime.InitRuntime(steps, out bool success);

      // allow this extension to now init any configurations that need to apply before the engine runs anything like adding a system module to Python2
      InitRuntime(configs);

      // with the engine initialized and configured, we can now create our Python language server against it
      m_langserver = CreateLanguageServer(m_runtime, configs.Server);

      // success
      m_status.EndInit();
    }
    catch (Exception e)
    {
      m_langserver = IronPythonLanguageServer.None;

      // fail
      m_status.EndInit("Error Initializing IronPython", new RuntimeInitError("IPY001", Id, e));
      RhinoCode.Logger.Error("Error Initializing IronPython | " + e.Message + "\n" + e.StackTrace);
    }
  }
}
