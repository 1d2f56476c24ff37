/*
 * Localizes the command that reloads the Python 3 runtime so that imported modules are picked up
 * again. The ReloadRuntimeCommand base performs the reload and then asks for either the success
 * text or the error text.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Languages;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.reloadCPythonEngine")]
  public class ReloadCPythonEngineCommand<TEditor> : ReloadRuntimeCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// The language spec passed to the base selects which runtime is reloaded. Python3 here matches
    /// the Python 3 labels set below.
    /// </summary>
    public ReloadCPythonEngineCommand()
      : base(LanguageSpec.Python3)
    {
      Title = Rhino.UI.Localization.LocalizeString("Reload Python 3 (CPython) Engine", 525);
      Description = Rhino.UI.Localization.LocalizeString("Reloads Python 3 engine. This attempts to reload all imported python modules. Use this when creating and testing a python module.", 526);
    }

    protected override string GetSuccessMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Successfully Reloaded Engine", 527);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Reloading Engine", 530);
    }
  }
}
