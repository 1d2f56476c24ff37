using System;
using System.Reflection;

using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.PriviZa;

namespace RhinoCodePlugin
{
  ///<summary>
  /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
  /// class. DO NOT create instances of this class yourself. It is the
  /// responsibility of Rhino to create an instance of this class.</para>
  ///</summary>
  public class RhinoCodeCmdPlugIn : PlugIn
  {
    /// <summary>
    /// Set by the constructor when the host creates the plug-in; stays null until then.
    /// </summary>
    public static RhinoCodeCmdPlugIn Instance { get; private set; }
    public RhinoCodeCmdPlugIn()
    {
      Instance = this;
    }

    /// <summary>
    /// Other plug-ins reach the Controller through this call, so it always returns the same shared
    /// instance.
    /// </summary>
    public override object GetPlugInObject()
    {
      return s_controller;
    }

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      // The scripting platform is started here, at load time, so later commands and the Controller
      // can find it running.
      Registrar.StartPlatform(true);
      // The script garage panel is registered with the host here; nothing else registers it.
      Components.ScriptGaragePanel.Register();

      return LoadReturnCode.Success;
    }

    public static string PluginLocation { get { return System.IO.Path.GetDirectoryName(typeof(RhinoCodeCmdPlugIn).Assembly.Location); } }

    static readonly Controller s_controller = new Controller();
    public static Version PluginVersion { get; } = typeof(RhinoCodeCmdPlugIn).Assembly.GetName().Version;
    #region API

    /// <summary>
    /// Public surface that other plug-ins use. Reach it through GetPlugInObject rather than
    /// creating it.
    /// </summary>
    public sealed class Controller
    {
      public bool SendReportsToConsole
      {
        // Passes straight through to the global RhinoCode setting, so a change affects every
        // caller, not only this controller.
        get => Rhino.Runtime.Code.RhinoCode.ReportProgressToConsole;
        set => Rhino.Runtime.Code.RhinoCode.ReportProgressToConsole = value;
      }

      public PythonScript CreatePython3Script()
      {
        // Python 3 has to be started before a Python3Script is built. The call can repeat on every
        // request.
        Registrar.StartScriptingLanguages(LanguageSpec.Python3, true);

        return new RhinoCodePlatform.PriviZa.Languages.Python3Script();
      }
    }

    #endregion
  }
}
