using System;
using System.Reflection;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy
{
  /// <summary>
  /// The environment of a component's script (ghenv): its component, document and solution step.
  /// </summary>
  public sealed class ScriptEnv
  {
    public ScriptEnv(ProxyDocument document, IGH_Component component, IGH_DataAccess dataAccess)
    {
      LegacyDocument = document;
      Component = component;
      DataAccessManager = dataAccess;
    }

    public ProxyDocument LegacyDocument { get; }

    public IGH_Component Component { get; }

    public IGH_DataAccess DataAccessManager { get; }

    public GH_Document Document => Component.OnPingDocument();

    public Version Version => Assembly.GetExecutingAssembly().GetName().Version;
  }
}
