/*
 * Localizes the reload command for the Python 2 runtime. The ReloadRuntimeCommand base performs
 * the reload, and this class supplies a success message as well as an error message for the base
 * to report.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Languages;
  using RhinoCodeEditor.Aspects;

  /// <summary>
  /// Reloads the runtime chosen by LanguageSpec.Python2, which is fixed at construction.
  /// </summary>
  [CommandIdentity("editor.reloadIronPythonEngine")]
  public class ReloadIronPythonEngineCommand<TEditor> : ReloadRuntimeCommand<TEditor> where TEditor : IEditor
  {
    public ReloadIronPythonEngineCommand()
      : base(LanguageSpec.Python2)
    {
      Title = Rhino.UI.Localization.LocalizeString("Reload Python 2 (IronPython) Engine", 531);
      Description = Rhino.UI.Localization.LocalizeString("Reloads IronPython 2 engine. This attempts to reload all imported python modules. Use this when creating and testing a python module.", 534);
    }

    /// <summary>
    /// Success and error text are separate overrides, so the base can show a distinct message for
    /// each outcome of the reload.
    /// </summary>
    protected override string GetSuccessMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Successfully Reloaded Engine", 535);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Reloading Engine", 536);
    }
  }
}
