/*
 * Builds the parameter lists and extra compile references used to generate code for project
 * commands, and runs a compiled command while mapping its outcome onto the invoke context. Header
 * and helper parameter arrays are created once and cached, while the run-main list is rebuilt on
 * every access.
 */
using Rhino.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.Projects;
using Rino = Rhino;


namespace RhinoCodePlatform.PriviZa.Projects;

public sealed partial class PriviZaProjectServer : BasePriviZaProjectServer
{
  private Param[] _headerParameters;
  private Param[] _helperMethodParameters;

  private static Param[] CreateHeaderParameters()
  {
    return
    [
      s_rhinoCommandParam,
      s_rhinoDocParam,
      s_rhinoRunModeParam,
      s_rhinoRunModeZeroCommand,
      s_aiTokenParam,
      s_rhinoCommandResultParam,
    ];
  }

  /// <summary>
  /// CompareExchange stores the new array only if the field is still null and returns the old
  /// value, which is null when this call wins, so the fallback read makes every caller get the same
  /// stored array.
  /// </summary>
  protected override Param[] HeaderParameters =>
    _headerParameters ?? Interlocked.CompareExchange(ref _headerParameters, CreateHeaderParameters(), null) ?? _headerParameters;

  protected override Param[] RunMainProgramParameters =>
  [
    s_rhinoCommandParam,
    s_rhinoDocParam,
    s_rhinoRunModeParam,
    s_rhinoRunModeZeroCommand,
    s_rhinoWriteResultParam,
  ];

  protected override Param[] HelperMethodParameters => _helperMethodParameters ??
    Interlocked.CompareExchange(ref _helperMethodParameters, new Param[]
    {
      s_rhinoCommandParam,
      s_rhinoDocParam,
      s_rhinoRunModeParam,
      s_rhinoRunModeZeroCommand,
      s_rhinoWriteResultParam,
      s_aiTokenParam,
    }, null) ?? _helperMethodParameters;

  protected override IEnumerable<Param> CreateInputParams()
  {
    yield return s_rhinoCommandParam;
    yield return s_rhinoDocParam;
    yield return s_rhinoRunModeParam;
    yield return s_rhinoRunModeZeroCommand;
    // A null AI token parameter is skipped here, whereas the header and helper lists include it
    // unconditionally.
    if (s_aiTokenParam is not null)
      yield return s_aiTokenParam;
    yield return s_rhinoCommandResultParam;
  }

  protected override IEnumerable<CompileReference> GetAdditionalReferences(bool netfxRefs)
  {
    // Netfx builds get no extra reference; otherwise the assembly of the token object's runtime
    // type is added.
    if (netfxRefs || s_aiToken is null)
      yield break;

    yield return CompileReference.FromAssembly(s_aiToken.GetType());
  }

  private static async Task RunCommandAsync(Command command, IProject project, Code code, RunContext runCtx, RunContext invokeCtx)
  {
    try
    {
      await code.RunAsync(runCtx);
      CaptureAndReport(command, project, runCtx, invokeCtx, true);
    }
    catch (ExitException exit)
    {
      ((ParamValueSet)invokeCtx.Outputs).Set("commandResult", (Result)exit.ExitCode, true, true);
    }
    catch (Exception ex)
    {
      // Any other failure is logged and written to the command line, and commandResult is left
      // unset.
      RhinoCode.Logger.Error($"Error executing command \"{command.EnglishName}\" of project \"{project.Identity}\" | {ex}");
      Rhino.RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Error occurred running command \"{0}\" | {1}", 71), code.Id, ex));
    }
  }
}
