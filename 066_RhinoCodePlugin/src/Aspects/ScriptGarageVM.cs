using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodePlugin.Aspects;

/// <summary>
/// Represents an observable vm instance to store and access scripts from.
/// </summary>
public class ScriptGarageVM : GarageAspect, IScriptGarage
{
  /// <summary>
  /// Initializes a new <see cref="ScriptGarageVM"/> instance.
  /// </summary>
  public ScriptGarageVM()
  {
  }

  #region members

  ICodesAspect? IScriptGarage.Scripts
  {
    // Explicit implementations forward to the base aspect so both interfaces share one storage.
    get => base.Scripts;
    set => base.Scripts = value;
  }
  ICodesAspect? IScriptGarage.EditorScripts
  {
    get => base.EditorScripts;
    set => base.EditorScripts = value;
  }

  #endregion
}
