/*
 * Reloads the Python engine used by the editor's current script. The constructor passes the Python
 * language spec to the base class, and Execute hands the current code's language to the inherited
 * ReloadEngine. The success and error texts come from the overrides below. If no script is
 * current, nothing is reloaded.
 */
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Reload python engine command.
/// </summary>
[CommandIdentity("gh1Editor.reloadPythonEngine", CommandExposure.Public)]
public class ReloadPythonEngineCommand<TEditor> : ReloadRuntimeCommand<TEditor>
  where TEditor : IEditor
{
  #region Constructor

  public ReloadPythonEngineCommand()
  : base(LanguageSpec.Python)
  {
    Title = Localization.LocalizeString("Reload Python Engine", 1498);
    Description = Localization.LocalizeString("Reloads Python engine of this script. This attempts to reload all imported python modules. Use this when creating and testing a python module.", 1499);
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Methods

  public override Task Execute(CancellationToken token)
  {
    if (m_editor.Codes.TryGetCurrent(out Rhino.Runtime.Code.Code code))
    {
      // Passes the current script's own language rather than a fixed value, so the reload targets
      // the engine that this script uses.
      ReloadEngine(code.Language);
    }

    return Task.CompletedTask;
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected override string GetSuccessMessage() =>
    Localization.LocalizeString("Successfully Reloaded Engine", 1500);

  protected override string GetErrorMessage() => 
    Localization.LocalizeString("Error Reloading Engine", 1501);

  #endregion
}
